using System;

namespace SOLRELIO.Core
{
    /// <summary>
    /// One field of a device frame that packs its value to bytes and unpacks it back (implemented
    /// by Parameter).
    /// </summary>
    public interface IParameter
    {
        string Name { get; set; }
        int Length { get; set; }
        string DataType { get; set; }
        int Position { get; set; }
        object Value { get; set; }
        String Group { get; set; }
        byte[] Pack();
        void Unpack(byte[] dataBuffer);
    }
}
