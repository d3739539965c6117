/*
 * Holds the message string for an invalid or corrupt return file.
 */
namespace Sollavo.Runtime.Structure.Forms.Data
{
    public static class Constants
    {
        public const string InvalidReturn = "Invalid or corrupt return file.";
    }
}
