namespace barracudalib.utils
{
    /// <summary>
    /// The values fit in two bits, 0 to 3. Alarm (3) means the clock is not synchronized.
    /// </summary>
    public enum _LeapIndicator
    {
        NoWarning = 0x00,	//no warning required

		LastMinute61 = 0x01, //last minute has 61 seconds

		LastMinute59 = 0x02, //last minute has 59 seconds

		Alarm = 0x03 //alarm condition (clock not synchronized)
    }
    /// <summary>
    /// Values 0 to 5 are set explicitly so the numeric casts stay fixed.
    /// </summary>
    public enum _Mode
    {
        SymmetricActive	= 0x00,
	    SymmetricPassive	= 0x01,
	    Client			    = 0x02,
	    Server		    	= 0x03,
	    Broadcast		    = 0x04,
	    Unknown		    	= 0x05
    }
    /// <summary>
    /// Values above 3 have no named member, so casts can produce unnamed values.
    /// </summary>
    public enum _Stratum
    {
        Unspecified = 0x00,

		PrimaryReference = 0x01,	//Stratum1

		SecondaryReference = 0x02, //Stratum2.15

		Reserved = 0x03	//Stratum16
    }
}
