namespace torneTec.SessionManagerGUI.Dongles
{
    /// <summary>
    ///  Represents a licence dongle found on the machine.
    /// </summary>
    public class Dongle
    {
        /// <summary>
        /// The licence identification number held by the dongle.
        /// </summary>
        public int LicenseIdentificationNumber { get; set; }

        /// <summary>
        /// The high part of the serial (the box mask for CodeMeter dongles).
        /// </summary>
        public int SerialHigh { get; set; }

        /// <summary>
        /// The low part of the serial (the serial number for CodeMeter dongles).
        /// </summary>
        public int SerialLow { get; set; }

        /// <summary>
        /// Indicates whether this is a CodeMeter dongle or a WIBU-KEY dongle.
        /// </summary>
        public bool IsCodeMeterDongle { get; set; }
    }
}
