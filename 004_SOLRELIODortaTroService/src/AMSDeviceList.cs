/*
 * Asks a COM export component for a device list and saves the reply as an XML file in common
 * application data. The ProgID is resolved to a CLSID, an instance is created, and GetDeviceList
 * is called with a request asking for all blocks. The method returns true only when the reply
 * parses and saves; parse or save errors are logged and give false.
 */
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using Velledex.AMS.Public.AmsGenericExports.Interop;
using System;
using System.Net.NetworkInformation;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.InteropServices.Expando;

namespace SOLRELIO.DortaTro.Service
{
    internal static class AMSDeviceList
    {
        public static bool GetDeviceListFromAMS()
        {
            bool status = true;
            Guid clsid = default(Guid);
            // A nonzero HRESULT throws here, outside the try, so the caller gets an exception
            // rather than false.
            int hr = COMNative.CLSIDFromProgID("AMSGenericExports.DeviceParams", ref clsid);
            if (hr != 0)
                throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + hr.ToString("X"));
            object pObject = Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
            object revision = null;
            object returnedXML = null;
            string sendXML = "<AMSExportParams Version=\"1\" ClientId=\"GALRAVIO1\" AllBlocks=\"true\"></AMSExportParams>";

            // If the object is not this type, returnedXML stays null, so ToString throws inside
            // the try and the method returns false.
            if (pObject is Velledex.AMS.Public.AmsGenericExports.Interop.DeviceParams)
                returnedXML = ((_DeviceParams)((Velledex.AMS.Public.AmsGenericExports.Interop.DeviceParams)pObject)).GetDeviceList(revision, sendXML);

            try
            {
                XmlDocument doc = new XmlDocument();
                // Parsing before saving means malformed XML is never written to disk.
                doc.LoadXml(returnedXML.ToString());
                doc.Save(SnapOnApplication.GetCommonAppDataPath("\\AMSDeviceList.xml"));
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception while saving AMSDeviceList.xml file, {0}", ex));
                status = false;
            }

            return status;
        }
    }
}
