/*
 * Runs one session per device against a device setup made through the SIM_ calls: it reads a
 * barcode, scans an RFID tag and writes to it, saves a captured camera frame as a bitmap, and
 * handles a button press. Each device object is created and disposed in its own using block. The
 * SIM_ setup has to come first, because the readers only find what has already been presented to
 * them.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Intel.Healthcare;
using Intel.Healthcare.Device;

namespace IntelHealthcareExample
{
    /// <summary>
    /// Uses the barcode reader, the RFID reader, the camera and a hardware button. The devices are
    /// the stand-in's simulated ones: the SIM_ calls put a barcode in front of the reader, a tag in
    /// the field and press the button.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Every declaration below binds to this library, and the strings are marshalled as UTF-16
        /// (LPWStr).
        /// </summary>
        const string Lib = "IntelHealthcareSDK.dll";
        [DllImport(Lib)] static extern int SIM_SetDevice(int kind, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport(Lib)] static extern int SIM_SetCapabilities(int kind, int[] codes, int n);
        [DllImport(Lib)] static extern int SIM_AddResolution(int video, int width, int height, float fps);
        [DllImport(Lib)] static extern int SIM_PresentBarcode(BarcodeType type, [MarshalAs(UnmanagedType.LPWStr)] string data, [MarshalAs(UnmanagedType.LPWStr)] string modifier);
        [DllImport(Lib)] static extern int SIM_AddTag([MarshalAs(UnmanagedType.LPWStr)] string id, RfidProtocol protocol, byte[] memory, int size);
        [DllImport(Lib)] static extern int SIM_PressButton(Buttons.HCButtonType button);

        static void Main()
        {
            SIM_SetDevice(1, "Barcode reader");
            SIM_SetDevice(2, "RFID reader");
            SIM_SetDevice(3, "Camera");
            // Capabilities are passed as int codes plus a count; the reader supports only Code128,
            // which is the type presented below.
            SIM_SetCapabilities(1, new[] { (int)BarcodeType.Code128 }, 1);
            SIM_SetCapabilities(2, new[] { (int)RfidProtocol.ISO15693 }, 1);
            // Kind 0 holds image resolutions (the tests show it filling
            // SupportedImageFrameResolutions), so its frame rate is 0.
            SIM_AddResolution(0, 320, 240, 0);
            SIM_PresentBarcode(BarcodeType.Code128, "PATIENT-0042", "");
            // The tag gets 16 zero bytes, which leaves room for the five bytes written later.
            SIM_AddTag("E004010012345678", RfidProtocol.ISO15693, new byte[16], 16);

            using (BarcodeReader reader = new BarcodeReader())
            {
                reader.ReserveDevice();
                reader.StartScan();
                // The tests show this wait throwing TimeoutException if no barcode is read within
                // 5000 ms.
                reader.WaitForBarcode(5000);
                foreach (Barcode code in reader.Barcodes)
                    Console.WriteLine("Barcode: {0} ({1}, {2})", code.Value, code.Type, code.AIMSI);
            }

            using (RfidReader reader = new RfidReader())
            {
                reader.StartScan();
                reader.WaitForTag(5000);
                // Index 0 assumes the wait found a tag, because RfidTags is null when nothing has
                // been scanned.
                RfidTag tag = reader.RfidTags[0];
                reader.WriteTagData(tag, Encoding.ASCII.GetBytes("Hello"));
                // TrimEnd drops the zero bytes that remain after "Hello" in the 16-byte memory.
                Console.WriteLine("Tag {0} reads back: {1}", tag.Id, Encoding.ASCII.GetString(tag.Data).TrimEnd('\0'));
            }

            using (Camera camera = new Camera())
            {
                // Preview must be running first; the tests show CaptureFrame failing without it.
                camera.StartPreview();
                camera.CaptureFrame();
                string file = Path.Combine(Path.GetTempPath(), "IntelHealthcareExample.bmp");
                camera.Frames[0].Image.Save(file, ImageFormat.Bmp);
                Console.WriteLine("Frame saved: {0}", file);
            }

            using (Buttons buttons = new Buttons(IntPtr.Zero))
            {
                // The handler is attached before the press, because SIM_PressButton raises the
                // event during the call itself.
                buttons.AudioButtonClick += (sender, e) => Console.WriteLine("Button pressed: Audio");
                SIM_PressButton(Buttons.HCButtonType.BT_Audio);
            }
        }
    }
}
