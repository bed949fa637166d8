using System;
using System.Data;
using DPI.Util;

namespace SOLRELIO.Core
{
    /// <summary>
    /// One device field: Pack and Unpack convert Value to and from raw bytes according to DataType
    /// and Length.
    /// </summary>
    public class Parameter : IParameter
    {
        /// <summary>
        /// Property to get and set the parameter name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Property to get and set the length of the parameter.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Property to get and set the data type of the parameter.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Property to get and set the position of the parameter.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Property to get and set the value of the parameter.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Property to get and set the group of the parameter.
        /// </summary>
        public String Group { get; set; }


        /// <summary>
        /// Constructor will initialize all the member variables to thier default values.
        /// </summary>
        public Parameter()
        {

        }

        /// <summary>
        /// Packs the parameter value into a byte array based on the data type of the parameter.
        /// </summary>
        /// <returns>Returns the array of packed bytes.</returns>
        public byte[] Pack()
        {
            // Initialize the memory with the length given in the parameter attribute.
            byte[] dataBuffer = new byte[Length];

            // Switch based on the data type of the parameter.
            switch (DataType)
            {
                // The buffer has Length bytes; every case writes from index 0, so Length must be
                // at least the bytes written or the copy throws.
                case "Bool":
                    bool boolValue = Convert.ToBoolean(Value);
                    dataBuffer[0] = boolValue == true ? (byte)1 : (byte)0;
                    break;


                case "Byte":
                    dataBuffer[0] = Convert.ToByte(Value);
                    break;


                // BitConverter is little-endian on this platform; reversing gives the most
                // significant byte first.
                case "Float":
                    // Convert the parameter value to the bytes.
                    byte[] floatData = BitConverter.GetBytes(Convert.ToSingle(Value));

                    // Reverse the bytes and copy into the destination memory which is dataBuffer.
                    Array.Reverse(floatData);
                    // Copies Length bytes from the front of the reversed float, so Length must be
                    // 4 or less.
                    Array.Copy(floatData, 0, dataBuffer, 0, Length);
                    break;



                // After reversal the int is big-endian; skipping index 0 drops the top byte. For
                // 0x00123456 and Length 3 the output is 12 34 56.
                case "Int24":
                    // Convert the parameter value to the bytes.
                    byte[] int24Data = BitConverter.GetBytes(Convert.ToInt32(Value));

                    // Reverse the bytes and copy into the destination memory which is dataBuffer.
                    Array.Reverse(int24Data);
                    Array.Copy(int24Data, 1, dataBuffer, 0, Length);
                    break;

               
                case "Int32":
                    // Convert the parameter value to the bytes.
                    byte[] int32Data = BitConverter.GetBytes(Convert.ToInt32(Value));

                    // Reverse the bytes and copy into the destination memory which is dataBuffer.
                    Array.Reverse(int32Data);
                    Array.Copy(int32Data, 0, dataBuffer, 0, Length);
                    break;

               
                case "Int16":
                    // Convert the parameter value to the bytes.
                    byte[] int16Data = BitConverter.GetBytes(Convert.ToInt16(Value));

                    // Reverse the bytes and copy into the destination memory which is dataBuffer.
                    Array.Reverse(int16Data);
                    // Int16 gives two bytes, so Length must be 2 or less.
                    Array.Copy(int16Data, 0, dataBuffer, 0, Length);
                    break;


                case "Packed":
                    // Re packaging of the number of 8 bits to 6 bits that the lengh has to be calulated appropriately
                    // and the remaining would be padded towards right.
                    string packedString = (String)Value;
                    // Only the low six bits of each character are kept, so lowercase letters would
                    // map to different codes; upper-casing keeps them apart.
                    packedString = packedString.ToUpper();   // Converting the string to uper case as device supports only uppercase .

                    // The number of 6-bit characters that fit: Length 6 gives 48 / 6 = 8
                    // characters.
                    int rePackagingBitsLength = (Length * 8) / 6;
                    // This buffer is sized to the string, so the padding branch in the loop below
                    // never runs.
                    byte[] rePackagingData = new byte[packedString.Length];

                    char[] packedChars = packedString.ToCharArray();
                    int packingIndex = 0, packedIndex = 0;

                    int packingCounter;
                    // Each group of 4 characters is reduced to 6 bits each (24 bits = 3 bytes);
                    // positions past the end of the string are padded with 0x20 (space).
                    for (int index = 0; index < packedString.Length; index++)
                    {
                        // Check if the content is exhausted and the re assembled packet has the data to proceed and if true we need to padd the data
                        rePackagingData[index] = (index < packedString.Length) ? (byte)packedChars[index] : (byte)32;

                    }


                    // Each pass packs four characters into three bytes. Length must be a multiple
                    // of 3, or the last pass writes past dataBuffer.
                    while (rePackagingBitsLength > 0)
                    {
                        // Initalize the integer parameter to be sent.
                        uint iParameterValue = 0;

                        // Iterate for the size of the parameter.
                        for (packingCounter = 0; packingCounter < 4; packingCounter++)
                        {
                            iParameterValue <<= 6;
                            if (packedIndex < packedString.Length)
                            {
                                // Masking with 0x3F keeps six bits: 'A' (0x41) becomes 0x01 and a
                                // space (0x20) stays 0x20.
                                iParameterValue |= (uint)(rePackagingData[packedIndex] & 0x3F);
                            }
                            else
                            {
                                // Characters past the end of the string are filled with the space
                                // code 0x20.
                                iParameterValue |= 0x20;
                            }
                            packedIndex++;
                        }

                        // Extract the lower three bytes, most significant first.
                        byte[] byteArr = BitConverter.GetBytes(iParameterValue);
                        // Writes bytes 2, 1, 0 of the little-endian value, so the top 24 bits go
                        // out most significant first.
                        for (packingCounter = 2; packingCounter >= 0; packingCounter--)
                        {
                            dataBuffer[packingIndex] = byteArr[packingCounter];
                            packingIndex++;
                        }

                        // Four characters are consumed per pass, matching the four-character count
                        // above.
                        rePackagingBitsLength -= 4;
                    }
                    break;

               
                case "String":
                    // Convert the parameter value into character array.
                    char[] stringContent = Convert.ToString(Value).ToCharArray();

                    // Copy the converted string data to the memory.
                    dataBuffer = new byte[Length];
                    // Each char is cut to its low byte; a string longer than Length throws on
                    // index out of range.
                    for (int iIndex = 0; iIndex < stringContent.Length; iIndex++)
                    {
                        dataBuffer[iIndex] = (byte)stringContent[iIndex];
                    }
                    break;

                
                case "Date":
                    // Get the Control of Parameter Value
                    DateTime pDateTime = Convert.ToDateTime(Value);

                    // You can get the following values
                    dataBuffer[0] = Convert.ToByte(pDateTime.Day);     // Day of Month value
                    dataBuffer[1] = Convert.ToByte(pDateTime.Month);
                    int iYear = Convert.ToInt32(pDateTime.Year);       // Year value
                    // The year is stored as an offset from 1900; 2024 is stored as 124. Years
                    // before 1900 or after 2155 make Convert.ToByte throw.
                    int iYearDiff = iYear - 1900;
                    dataBuffer[2] = Convert.ToByte(iYearDiff);
                    break;

               
                default:
                    throw (new NotImplementedException("Data Type not implemented"));
                   
            }
            return dataBuffer;
        }

        /// <summary>
        /// Unpacks a byte array into the parameter value based on the data type of the parameter.
        /// </summary>
        /// <param name="dataBuffer">Byte array from which the value is to be extracted.</param>
        public void Unpack(byte[] dataBuffer)
        {
            // Throws on a null or empty buffer; each case then assumes enough bytes for its type.
            Guard.CollectionNotNullOrEmpty(dataBuffer, "dataBuffer");

            // Switch based on the data type.
            switch (DataType)
            {
                case "Bool":
                    // Store the value.
                    Value = (dataBuffer[0] == 1);
                    break;


                case "Byte":
                    Value = dataBuffer[0];
                    break;


                case "Float":
                    // Device sent float as (CD CC CC C2), need to be converted to C2CCCCCD
                    byte[] floatData = new byte[4];
                    // The device sends the float most significant byte first; it is reversed into
                    // little-endian for BitConverter.
                    floatData[0] = dataBuffer[3];
                    floatData[1] = dataBuffer[2];
                    floatData[2] = dataBuffer[1];
                    floatData[3] = dataBuffer[0];
                    Value = BitConverter.ToSingle(floatData, 0);
                    break;



                // Three big-endian bytes are combined into an unsigned value: 12 34 56 gives
                // 0x123456.
                case "Int24":
                    // Intializing the sum value of the bytes.
                    uint int24Value = 0;

                    // Bits are left shifted and sumed.
                    for (int iIndex = 0, iCount = 0; iCount < 3; iIndex++, iCount++)
                    {
                        int24Value <<= 8;
                        int24Value |= dataBuffer[iIndex];
                    }

                    // Store the value.
                    Value = int24Value;

                    break;



                case "Int16":
                    // This reverses the caller's array in place, so the caller sees its buffer
                    // changed.
                    Array.Reverse(dataBuffer);
                    short int16Value = BitConverter.ToInt16(dataBuffer, 0);

                    // Store the value.
                    Value = int16Value;

                    break;



                // Four big-endian bytes give a uint, so values from 0x80000000 up stay positive.
                case "Int32":
                    // Intializing the sum value of the bytes.
                    uint int32Value = 0;

                    // Bits are left shifted and sumed.
                    for (int iIndex = 0, iCount = 0; iCount < 4; iIndex++, iCount++)
                    {
                        int32Value <<= 8;
                        int32Value |= dataBuffer[iIndex];
                    }

                    // Store the value.
                    Value = int32Value;
                    break;



                case "Packed":
                    byte[] packedString = new byte[Length];

                    // Allocate memory for the retrieved data.
                    int bitsToShift = (Length * 4) / 3;
                    char[] packedChar = new char[bitsToShift];

                    // Store the length bytes into the 'temp'.
                    int totalBits = Length;
                    // Copies Length bytes from the buffer, so the buffer must hold at least Length
                    // bytes.
                    Array.Copy(dataBuffer, 0, packedString, 0, packedString.Length);

                    // Process till the temporary buffer is exhausted.
                    for (int sourceIndex = 0, destIndex = 0; sourceIndex < packedString.Length; sourceIndex++)
                    {
                        
                        // Reads three bytes each pass; Length must be a multiple of 3 or the index
                        // runs past the buffer.
                        int stopRange = sourceIndex + 3;
                        int index;
                        uint packedByte = 0;

                        for (index = sourceIndex; index < stopRange; index++)
                        {
                            packedByte <<= 8;
                            packedByte |= packedString[index];
                        }

                        // Moves sourceIndex to the last byte read, so the loop increment lands on
                        // the next group.
                        sourceIndex = stopRange - 1;

                        // Moves the 24 bits to the top of the uint so each character is read from
                        // bits 31 to 26.
                        packedByte <<= 8;

                        for (index = 0; index < 4; index++)
                        {
                            byte bits = (byte)((packedByte & 0xFC000000) >> 26);
                            // Codes with bit 0x20 set stay as-is (space, digits, punctuation); the
                            // rest get 0x40 added back, so 0x01 returns to 'A'.
                            bits = ((bits & 0x20) == 0x20) ? bits : (byte)(bits | 0x40);
                            packedChar[destIndex] = (char)bits;
                            packedByte <<= 6;
                            destIndex++;
                        }
                    }

                    // Trailing spaces added as padding are removed.
                    Value = new string (packedChar).TrimEnd(null);
                    break;


                case "String":
                    // Copy each byte in the buffer to a character.
                    char[] stringData = new char[dataBuffer.Length];
                    for (int index = 0; index < dataBuffer.Length; index++)
                    {
                        stringData[index] = (char)dataBuffer[index];
                    }

                    // Convert the character array into a string (C# .NET specific).
                    string stringValue = new string(stringData);

                    // Trim resultant string of unwanted space which may have carried over from the device.
                    Value = stringValue.Trim(' ', '\0');

                    break;


                case "Date":
                    SOLRELIO.Client.DeviceDateTimeFormatter converDateTime = new SOLRELIO.Client.DeviceDateTimeFormatter();

                    int day = converDateTime.DayFormatter(dataBuffer[0]);
                    int month = converDateTime.MonthFormatter(dataBuffer[1]);
                    int year = converDateTime.YearFormatter(dataBuffer[2]);
                    // Throws if the decoded day, month or year do not form a real date.
                    DateTime dateTime = new DateTime(year, month, day);
                    Value = dateTime;

                    break;


                default:
                    throw new Exception("Case not found Invalid or uncompleted data type " + DataType.ToString());
            }
        }
    }
}
