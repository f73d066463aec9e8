/*
 * Plain record for one RFID tag found by an inventory scan.
 */
namespace CashRegisterApp.Common.Drivers
{
    class TagInfo
    {
        /// <summary>
        /// Eight-byte UID in the order it comes from the reply, which is the reverse of its hex
        /// text.
        /// </summary>
        public byte[] UID = new byte[8];
        public int Ant;
        public byte DSFID;
    }
}
