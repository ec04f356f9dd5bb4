/*
 * Holds compile-time constants for the product: name, version, a registry key path with a value
 * name, web links, manufacturer, library file name and an evaluation period in days.
 */
using barracudalib.utils;

namespace barracudalib.utils
{
    public class Defaults
    {
        
        /// <summary>
        /// As const fields, these values are compiled into callers, which must be rebuilt after
        /// edits.
        /// </summary>
        public const string PRODUCT_NAME		= "musicfone";
        public const string PRODUCT_VERSION     = "1.0.9";
        public const string TEST_PERIOD_REG_KEY	= @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
        public const string TEST_PERIOD_VALUE_NAME	= "0x660840";
        public const string PURCHASE_URL		= "http://www.product.example";
	    public const string SUPPORT_URL		    = "http://www.product.example/support.htm";
        public const string MANUFACTURER_NAME	    	= "brarivel GmbH";
        public const string MUSICFONE_LIBRARY		= "musicfoneMusicLibrary.xml";
        public const double EVALUATION_PERIOD           = 31;   // days from installation

    }
}
