namespace DPI
{
    /// <summary>
    /// Device type codes of the transmitters the feature handlers tell apart (Identity.DeviceTypeCode).
    /// From the repo: 2700 FF = 0x2000 (GalravioTransmitter.TYPE_2700_FIELDBUS), 5700 FF = 0x5700
    /// (TYPE_5700_FIELDBUS), Coriolis 4200 = 8011 (TYPE_4200). The repo gives no code for the others;
    /// they are numbered apart from every code used elsewhere (device data, GalravioTransmitter,
    /// the stand-in devices), all distinct.
    /// </summary>
    public enum FDADeviceType
    {
        Transmitter_2700FF = 0x2000,
        Transmitter_5700FoundationFieldbus = 0x5700,
        Transmitter_Coriolis4200 = 8011,

        Transmitter_1100HART = 0xF101,
        Transmitter_2400HART = 0xF102,
        Transmitter_2600HART = 0xF103,
        Transmitter_3051CHART = 0xF104,
        Transmitter_3051E031 = 0xF105,
        Transmitter_3051Ifvault = 0xF106,
        Transmitter_3051P031 = 0xF107,
        Transmitter_3095FHART = 0xF108,
        Transmitter_3100HART = 0xF109,
        Transmitter_3300HART = 0xF10A,
        Transmitter_3500HART = 0xF10B,
        Transmitter_3595HART = 0xF10C,
        Transmitter_361HART = 0xF10D,
        Transmitter_421HART = 0xF10E,
        Transmitter_5700FoundationFieldbus_6500 = 0xF10F,
        Transmitter_5700HART_6500 = 0xF110,
        Transmitter_644HART = 0xF111,
        Transmitter_648Wireless = 0xF112,
        Transmitter_8712HART = 0xF113,
        Transmitter_8712MLineFF = 0xF114,
        Transmitter_8714iElectromagneticTransmitter = 0xF115,
        Transmitter_8714iHART = 0xF116,
        Transmitter_8732MLineHart = 0xF117,
        Transmitter_Coriolis5500 = 0xF118,
        Transmitter_Coriolis5700FoundationFieldbus = 0xF119,
        Transmitter_Coriolis5700HART = 0xF11A,
        Transmitter_Rosemount2140 = 0xF11B
    }
}
