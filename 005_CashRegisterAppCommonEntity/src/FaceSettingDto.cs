/*
 * Face-recognition settings: on/off, camera index and second-screen display, with both flags off
 * by default.
 */
namespace CashRegisterApp.Common.Entity
{
    public class FaceSettingDto
    {
        public bool enabled { get; set; } = false;

        public int cameraIndex { get; set; }

        public bool secondScreenShow { get; set; } = false;
    }
}
