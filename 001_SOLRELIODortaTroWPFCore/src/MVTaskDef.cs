/*
 * Defines the data for a meter verification task: device details, test, customer and email
 * settings, the single and group task definitions that hold them, and global settings. Every type
 * is marked for DataContractSerializer. The task and global settings types also round-trip through
 * XmlSerializer in ToXML and FromXML, which takes public read/write members and ignores the
 * DataMember marks. AMSDeviceInfoProperty writes its own XML as attributes. The Clone methods give
 * shallow copies, while ObjectCopier gives a deep copy through the same XML round trip.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Holds free-form device properties as name/value pairs and stores them as attributes on the
    /// single element the serializer opens for it, so every key must be a valid XML attribute name.
    /// </summary>
    [Serializable]
    public class AMSDeviceInfoProperty : Dictionary<String, String>, IXmlSerializable
    {
        /// <summary>
        /// No schema is supplied, so XmlSerializer works from ReadXml and WriteXml alone.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the current element's attributes, a repeated name overwriting the earlier value,
        /// and then moves past the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                this[reader.Name] = reader.Value;
            }
            // Returning to the element node first makes Skip pass over the whole element and its
            // content rather than start from an attribute. Only attributes become entries, so any
            // child elements are dropped.
            reader.MoveToElement();
            reader.Skip();
        }

        /// <summary>
        /// Writes only attributes, because the start and end tags come from the caller, so an empty
        /// dictionary yields an empty element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, string> item in this)
            {
                writer.WriteAttributeString(item.Key, item.Value);
            }
        }
    }

    /// <summary>
    /// Flat record of one device in which every member is a string except the DeviceProperty bag.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AMSDeviceInfo
    {
        [DataMember]
        public String AMSTag { get; set; }

        [DataMember]
        public String AMSTagDisplay { get; set; }

        [DataMember]
        public String PlantServer { get; set; }

        [DataMember]
        public String AMSId { get; set; }

        [DataMember]
        public String Manufacturer { get; set; }

        [DataMember]
        public String DevType { get; set; }

        [DataMember]
        public String DevRev { get; set; }

        [DataMember]
        public String Protocol { get; set; }

        [DataMember]
        public String Status2 { get; set; }

        [DataMember]
        public String Status { get; set; }

        [DataMember]
        public String SISDevice { get; set; }

        [DataMember]
        public String MajorCategory { get; set; }

        [DataMember]
        public String MinorCategory { get; set; }

        [DataMember]
        public String HartDeviceId { get; set; }

        [DataMember]
        public String FFDeviceId { get; set; }

        [DataMember]
        public String DeviceDescription { get; set; }

        [DataMember]
        public String DevicePhysicalPath { get; set; }

        [DataMember]
        public AMSDeviceInfoProperty DeviceProperty { get; set; }
        
        ///<summary>
        /// gets or sets the value of the property with the given name.
        ///</summary>
        public object this[string propertyName]
        {
            get
            {
                // Looks up a public property by exact, case-sensitive name. For example,
                // this["Manufacturer"] returns the Manufacturer value, and an unknown name returns
                // null.
                System.Reflection.PropertyInfo myPropInfo = typeof(AMSDeviceInfo).GetProperty(propertyName);
                if (myPropInfo != null)
                    return myPropInfo.GetValue(this, null);
                else
                    return null;
            }
            set
            {
                // An unknown name makes the set do nothing, while a known name given a value of
                // the wrong type makes SetValue throw.
                System.Reflection.PropertyInfo myPropInfo = typeof(AMSDeviceInfo).GetProperty(propertyName);
                if (myPropInfo != null)
                    myPropInfo.SetValue(this, value, null);
            }
        }
    }

    public class AMSDeviceInfoList : KeyedCollection<String, AMSDeviceInfo>
    {
        /// <summary>
        /// The key joins AMSTag and Status2 with no separator: "FT-101" and "A" give "FT-101A". A
        /// tag can therefore appear once per Status2 value, a null part adds nothing, and adding an
        /// item whose key is already present throws.
        /// </summary>
        protected override string GetKeyForItem(AMSDeviceInfo item)
        {
            String Tag = item.AMSTag;
            String Status2 = item.Status2;
            return Tag + Status2;
        }
    }

    [Serializable]
    [DataContract]
    public class MeterVerificationTestInfo
    {
        [DataMember]
        public String TestName { get; set; }

        [DataMember]
        public String TestNote { get; set; }

        [DataMember]
        public bool GenerateReport { get; set; }

        /// <summary>
        /// GenerateReport is true by default only through this constructor, and the two-argument
        /// constructor leaves it false. XmlSerializer runs this constructor when reading, but
        /// DataContractSerializer runs none.
        /// </summary>
        public MeterVerificationTestInfo()
        {
            GenerateReport = true;
        }

        public MeterVerificationTestInfo(String testName, String testNote)
        {
            TestName = testName;
            TestNote = testNote;
        }
    }

    [Serializable]
    [DataContract]
    public class MeterVerificationCustomerInfo
    {
        [DataMember]
        public String InstrumentOwner { get; set; }

        [DataMember]
        public String CompanyName { get; set; }

        [DataMember]
        public String ContactName { get; set; }

        [DataMember]
        public String ContactNumber { get; set; }

        [DataMember]
        public String Location { get; set; }

        [DataMember]
        public String ApplicationService { get; set; }

        /// <summary>
        /// Empty strings keep every field non-null, whereas the six-argument constructor stores
        /// whatever it is given, null included.
        /// </summary>
        public MeterVerificationCustomerInfo()
        {
            InstrumentOwner = "";
            CompanyName = "";
            ContactName = "";
            ContactNumber = "";
            Location = "";
            ApplicationService = "";
        }

        public MeterVerificationCustomerInfo(
            string instrumentOwner,
            string companyName,
            string contactName,
            string contactNumber,
            string location,
            string applicationService
            )
        {
            InstrumentOwner = instrumentOwner;
            CompanyName = companyName;
            ContactName = contactName;
            ContactNumber = contactNumber;
            Location = location;
            ApplicationService = applicationService;
        }

        /// <summary>
        /// MemberwiseClone copies the six string references, and because strings are immutable the
        /// copy behaves as independent.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    [DataContract]
    public class MeterVerificationEmailAccountInfo
    {
        [DataMember]
        public String AccountName { get; set; }

        [DataMember]
        public String EmailAddress { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String SMTPServerName { get; set; }

        [DataMember]
        public Int32 PortNumber { get; set; }

        [DataMember]
        public String ToList { get; set; }

        [DataMember]
        public String CcList { get; set; }

        [DataMember]
        public Int32 NotificationType { get; set; }

        [DataMember]
        public bool UseSSL { get; set; }

        public MeterVerificationEmailAccountInfo()
        {
        }

        /// <summary>
        /// Every member is a string, Int32 or bool, so this shallow copy shares nothing that can be
        /// changed in place.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Base task definition. The KnownType entries let DataContractSerializer accept the two meter
    /// verification subtypes wherever this base type is declared.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(MeterVerificationTaskDefinition))]
    [KnownType(typeof(MeterVerificationGroupTaskDefinition))]
    public class SnapOnTaskDefinition : IDortaTroTaskDefinition
    {
        [DataMember]
        public AppConstants.TaskType Type { get; set; }

        [DataMember]
        public String Name { get; set; }
        
        [DataMember]
        public String TaskExecuterName { get; set; }

        [DataMember]
        public String ID { get; set; }

        [DataMember]
        public Boolean Enabled { get; set; }

        [DataMember]
        public TriggerSettings Trigger { get; set; }

        /// <summary>
        /// Context has no DataMember, so DataContractSerializer leaves it out and it is null after
        /// deserialization.
        /// </summary>
        public Common.OperationContext Context { get; set; }

        /// <summary>
        /// Shallow copy, so the clone shares the same Trigger and Context objects with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [CollectionDataContract]
    [KnownType(typeof(MeterVerificationTaskDefinition))]
    [KnownType(typeof(MeterVerificationGroupTaskDefinition))]
    public class SnapOnTaskDefinitionList : KeyedCollection<String, SnapOnTaskDefinition>
    {
        /// <summary>
        /// Items are keyed by ID, so IDs must be unique within a list, and adding a second
        /// definition with an existing ID throws.
        /// </summary>
        protected override string GetKeyForItem(SnapOnTaskDefinition item)
        {
            return item.ID;
        }
    }

    [Serializable]
    [DataContract]
    public class MeterVerificationTaskDefinition : SnapOnTaskDefinition, ICloneable, IDisposable
    {
        [DataMember]
        public Int32 MVOutputType { get; set; }

        [DataMember]
        public String FFDeviceTag { get; set; }

        /// <summary>
        /// GroupName has no DataMember, so DataContractSerializer drops it, but ToXML still writes
        /// it because it is a public property.
        /// </summary>
        public String GroupName { get; set; }

        [DataMember]
        public MeterVerificationTestInfo MeterVerificationTestInfo { get; set; }

        [DataMember]
        public MeterVerificationCustomerInfo MeterVerificationCustomerInfo { get; set; }

        [DataMember]
        public MeterVerificationEmailAccountInfo MeterVerificationEmailAccountInfo { get; set; }

        [DataMember]
        public AMSDeviceInfo AMSDeviceInfo { get; set; }

        /// <summary>
        /// XmlSerializer writes public read/write properties and fields rather than the DataMember
        /// set. DeviceProperty goes through its own WriteXml.
        /// </summary>
        public string ToXML()
        {
            // Serialize
            XmlSerializer formatter =
                new XmlSerializer(typeof(MeterVerificationTaskDefinition));
            TextWriter writer = new StringWriter();
            formatter.Serialize(writer, this);
            // A closed StringWriter keeps its buffer, so ToString still returns the full text
            // after Close.
            writer.Close();
            return writer.ToString();
        }

        /// <summary>
        /// Reverses ToXML. Malformed or mismatched XML makes Deserialize throw
        /// InvalidOperationException. The parameterless constructor runs first, so Type and
        /// TaskExecuterName keep their defaults when the XML omits them.
        /// </summary>
        public static MeterVerificationTaskDefinition FromXML(string configuration)
        {
            // Deserialize
            XmlSerializer formatter =
                new XmlSerializer(typeof(MeterVerificationTaskDefinition));
            TextReader reader = new StringReader(configuration);
            MeterVerificationTaskDefinition configuration1 =
                (MeterVerificationTaskDefinition)formatter.Deserialize(reader);
            reader.Close();

            return configuration1;
        }
        
        /// <summary>
        /// Each new definition, including each group, starts with this task type and this executer
        /// name.
        /// </summary>
        public MeterVerificationTaskDefinition()
        {
            Type = AppConstants.TaskType.MaxEV;
            TaskExecuterName = "MVTaskExecuter";
        }

        /// <summary>
        /// Hides the base Clone but, like it, is shallow: the test, customer and email info objects
        /// and AMSDeviceInfo stay shared with the original.
        /// </summary>
        public new object Clone()
        {
            return this.MemberwiseClone();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the info references and empties the DeviceProperty dictionary in place. Because
        /// Clone is shallow, disposing a clone also empties the DeviceProperty seen by the original
        /// and by every other clone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.MeterVerificationTestInfo = null;
                this.MeterVerificationCustomerInfo = null;
                this.MeterVerificationEmailAccountInfo = null;
                this.FFDeviceTag = string.Empty;
                if (this.AMSDeviceInfo != null)
                {
                    if (this.AMSDeviceInfo.DeviceProperty != null)
                    {
                        if (this.AMSDeviceInfo.DeviceProperty.Count > 0)
                        {
                            this.AMSDeviceInfo.DeviceProperty.Clear();
                        }
                    }
                }
            }
        }
    }

    [Serializable]
    [DataContract]
    public class MeterVerificationGroupTaskDefinition : MeterVerificationTaskDefinition, ICloneable
    {
        /// <summary>
        /// A public field rather than a property, yet both serializers include it:
        /// DataContractSerializer through the DataMember mark and XmlSerializer because it is
        /// public.
        /// </summary>
        [DataMember]
        public List<MeterVerificationTaskDefinition> DeviceList;

        /// <summary>
        /// The base constructor runs first, so a group also gets the default Type and
        /// TaskExecuterName, and DeviceList starts empty rather than null.
        /// </summary>
        public MeterVerificationGroupTaskDefinition()
        {
            DeviceList = new List<MeterVerificationTaskDefinition>();
        }

        /// <summary>
        /// Shallow, so the clone and the original share one DeviceList, and a device added through
        /// either shows in both.
        /// </summary>
        public new object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    [DataContract]
    public class GlobalSettingsDefinition : ICloneable
    {
        [DataMember]
        public MeterVerificationCustomerInfo MeterVerificationCustomerInfo { get; set; }

        [DataMember]
        public MeterVerificationEmailAccountInfo MeterVerificationEmailAccountInfo { get; set; }

        /// <summary>
        /// Same XmlSerializer round trip as the task definition, here covering only the customer
        /// and email settings.
        /// </summary>
        public string ToXML()
        {
            // Serialize
            XmlSerializer formatter =
                new XmlSerializer(typeof(GlobalSettingsDefinition));
            TextWriter writer = new StringWriter();
            formatter.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        public static GlobalSettingsDefinition FromXML(string configuration)
        {
            // Deserialize
            XmlSerializer formatter =
                new XmlSerializer(typeof(GlobalSettingsDefinition));
            TextReader reader = new StringReader(configuration);
            GlobalSettingsDefinition configuration1 =
                (GlobalSettingsDefinition)formatter.Deserialize(reader);
            reader.Close();

            return configuration1;
        }

        public GlobalSettingsDefinition()
        {
        }

        /// <summary>
        /// Shallow copy that shares the customer and email info objects with the original.
        /// ObjectCopier.Clone gives separate copies.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public static class ObjectCopier
    {
        /// <summary>
        /// Perform a deep Copy of the object.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // IsSerializable reflects the [Serializable] mark, but the copy goes through
            // XmlSerializer. T therefore also needs a public parameterless constructor, and only
            // public read/write members survive.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null)) 
            {
                return default(T);
            }

            // Serialize
            XmlSerializer formatter = new XmlSerializer(typeof(T));
            TextWriter writer = new StringWriter();
            formatter.Serialize(writer, source);
            TextReader reader = new StringReader(writer.ToString());
            // Deserializing builds new objects for every nested member, so unlike the Clone
            // methods the result shares no changeable state with source.
            return (T)formatter.Deserialize(reader);
        }
    }
}
