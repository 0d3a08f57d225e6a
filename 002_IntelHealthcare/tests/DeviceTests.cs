/*
 * Tests the device classes against a device world that is reset before every test. The constructor
 * calls SIM_Reset and then names three devices, sets barcode and RFID capabilities, adds two
 * camera options and adds five resolutions. Each test then places barcodes or tags, or presses
 * buttons, through Sim, drives BarcodeReader, RfidReader, Camera or Buttons, and checks the
 * results with xUnit asserts. Reservation, scan filters, read windows, tag writes, camera
 * settings, button events, error mapping, long answers and empty lists are all covered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Intel.Healthcare;
using Intel.Healthcare.Device;
using Intel.Healthcare.Exception;
using Xunit;
using Btn = Intel.Healthcare.Device.Buttons.HCButtonType;

namespace IntelHealthcare.Tests
{
    /// <summary>The stand-in's functions that set the simulated world.</summary>
    static class Sim
    {
        /// <summary>
        /// Arrays are passed to the library together with an explicit count argument, since the
        /// native side does not get their length.
        /// </summary>
        const string Lib = "IntelHealthcareSDK.dll";
        [DllImport(Lib)] public static extern void SIM_Reset();
        [DllImport(Lib)] public static extern int SIM_SetDevice(int kind, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport(Lib)] public static extern int SIM_SetCapabilities(int kind, int[] codes, int n);
        [DllImport(Lib)] public static extern int SIM_SetCameraOption(int option, int min, int max, int def, int step);
        [DllImport(Lib)] public static extern int SIM_AddResolution(int video, int width, int height, float fps);
        [DllImport(Lib)] public static extern void SIM_SetPortraitMode(int on);
        [DllImport(Lib)] public static extern int SIM_PresentBarcode(BarcodeType type, [MarshalAs(UnmanagedType.LPWStr)] string data, [MarshalAs(UnmanagedType.LPWStr)] string modifier);
        [DllImport(Lib)] public static extern int SIM_AddTag([MarshalAs(UnmanagedType.LPWStr)] string id, RfidProtocol protocol, byte[] memory, int size);
        [DllImport(Lib)] public static extern int SIM_PressButton(Btn button);

        /// <summary>
        /// Passes the array length as the size, so a null memory array throws here; the null case
        /// calls SIM_AddTag directly instead.
        /// </summary>
        public static void AddTag(string id, RfidProtocol protocol, params byte[] memory) { SIM_AddTag(id, protocol, memory, memory.Length); }
    }

    public class DeviceTests
    {
        /// <summary>
        /// These are the option codes given to SIM_SetCameraOption, and the camera reports them
        /// with Description "Brightness" and "Zoom".
        /// </summary>
        const int Brightness = 1, Zoom = 13;

        /// <summary>
        /// xUnit creates a new instance for each test, so this constructor runs every time, and
        /// SIM_Reset clears barcodes, tags and settings left by earlier tests.
        /// </summary>
        public DeviceTests()
        {
            Sim.SIM_Reset();
            Sim.SIM_SetDevice(1, "Scanner");
            Sim.SIM_SetDevice(2, "Reader");
            Sim.SIM_SetDevice(3, "Cam");
            // The three types are listed in this order, and SupportedTypes reports them in the
            // same order.
            Sim.SIM_SetCapabilities(1, new[] { (int)BarcodeType.Code39, (int)BarcodeType.Code128, (int)BarcodeType.QRCode }, 3);
            Sim.SIM_SetCapabilities(2, new[] { (int)RfidProtocol.ISO15693, (int)RfidProtocol.ISO14443A }, 2);
            // Brightness runs from 0 to 100 with default 50 and step 10; zoom runs from 1 to 4
            // with default 1 and step 1.
            Sim.SIM_SetCameraOption(Brightness, 0, 100, 50, 10);
            Sim.SIM_SetCameraOption(Zoom, 1, 4, 1, 1);
            // Kind 0 adds image sizes and kind 1 adds video sizes with frame rates; 640x480
            // appears at both 30 and 15 fps, yet it is listed only once as a video resolution.
            Sim.SIM_AddResolution(0, 320, 240, 0);
            Sim.SIM_AddResolution(0, 160, 120, 0);
            Sim.SIM_AddResolution(1, 640, 480, 30);
            Sim.SIM_AddResolution(1, 640, 480, 15);
            Sim.SIM_AddResolution(1, 320, 240, 30);
        }

        /// <summary>
        /// The ScanTypes and ScanProtocols setters take collection objects, so these helpers fill
        /// one with Add.
        /// </summary>
        static BarcodeTypes Types(params BarcodeType[] types) { var t = new BarcodeTypes(); foreach (var x in types) t.Add(x); return t; }
        /// <summary>
        /// Joins the items' ToString values with commas, so enum members show by name, for example
        /// "Code39,Code128,QRCode".
        /// </summary>
        static string List(System.Collections.IEnumerable items) { return string.Join(",", items.Cast<object>()); }
        static RfidProtocols Protocols(params RfidProtocol[] ps) { var t = new RfidProtocols(); foreach (var x in ps) t.Add(x); return t; }

        /// <summary>
        /// Scanning must come before reading RfidTags, which stays null until a tag is read; the
        /// wait throws TimeoutException if no tag shows up within 1000 ms.
        /// </summary>
        static RfidTag ScanOneTag(RfidReader reader)
        {
            reader.StartScan();
            reader.WaitForTag(1000);
            return reader.RfidTags[0];
        }

        [Fact]
        public void ReserveAndRelease()
        {
            using (var reader = new BarcodeReader("Scanner"))
            {
                // A reservation is exclusive: a second instance using timeout 0 gets
                // TimeoutException until the first one releases.
                reader.ReserveDevice();
                using (var other = new BarcodeReader())
                    Assert.Throws<TimeoutException>(() => other.ReserveDevice(0));
                reader.ReleaseDevice();
                using (var other = new BarcodeReader())
                    other.ReserveDevice(0);
            }
            // Dispose releases the reservation, so the next Camera can reserve with no wait.
            using (var camera = new Camera("Cam"))
                camera.ReserveDevice();
            using (var camera = new Camera())
                camera.ReserveDevice(0);   // the Dispose above released it

            // The constructor accepts an unknown name, and the failure only comes at
            // ReserveDevice, with the name included in the message.
            var ex = Assert.Throws<DeviceNotFoundException>(() => new RfidReader("Nope").ReserveDevice());
            Assert.Contains("Nope", ex.Message);
        }

        [Fact]
        public void BarcodeSupportedAndScanTypes()
        {
            using (var reader = new BarcodeReader())
            {
                Assert.Equal("Code39,Code128,QRCode", List(reader.SupportedTypes));
                Assert.Equal("Code39,Code128,QRCode", List(reader.ScanTypes));
                // ScanTypes may be narrowed to a subset of SupportedTypes; PDF417 is not supported
                // and is rejected.
                reader.ScanTypes = Types(BarcodeType.QRCode);
                Assert.Equal("QRCode", List(reader.ScanTypes));
                Assert.Throws<ArgumentException>(() => reader.ScanTypes = Types(BarcodeType.PDF417));
            }
        }

        [Fact]
        public void BarcodeLengths()
        {
            using (var reader = new BarcodeReader())
            {
                reader.ReserveDevice();
                reader.MinimumLength = 3;
                reader.MaximumLength = 8;
                Assert.Equal(3, reader.MinimumLength);
                Assert.Equal(8, reader.MaximumLength);
            }
        }

        [Fact]
        public void ScanAndReadBarcodes()
        {
            // Only this barcode passes all three filters, which are length 3 to 10 and type
            // Code128 or Code39; that is why Single succeeds below.
            Sim.SIM_PresentBarcode(BarcodeType.Code128, "ABC123", "1");
            Sim.SIM_PresentBarcode(BarcodeType.Code39, "XY", "");           // shorter than the minimum
            Sim.SIM_PresentBarcode(BarcodeType.Code39, "TOO-LONG-CODE", ""); // longer than the maximum
            Sim.SIM_PresentBarcode(BarcodeType.QRCode, "QR1", "");           // not a scan type
            using (var reader = new BarcodeReader())
            {
                reader.MinimumLength = 3;
                reader.MaximumLength = 10;
                reader.ScanTypes = Types(BarcodeType.Code128, BarcodeType.Code39);
                reader.StartScan();
                reader.WaitForBarcode(1000);

                Barcode code = reader.Barcodes.Cast<Barcode>().Single();
                Assert.Equal("ABC123", code.Value);
                Assert.Equal(BarcodeType.Code128, code.Type);
                // AIMSI is the AIM symbology identifier: ']' followed by C for Code128 and then
                // the modifier "1".
                Assert.Equal("]C1", code.AIMSI);
                Assert.Equal("1", code.Modifier);

                // Presenting Unknown with null data clears the presented barcodes, so a new scan
                // finds nothing and the 50 ms wait times out.
                Sim.SIM_PresentBarcode(BarcodeType.Unknown, null, null);
                reader.StartScan();
                Assert.Throws<TimeoutException>(() => reader.WaitForBarcode(50));
            }
        }

        [Fact]
        public void RfidProtocolsSupportedAndScanned()
        {
            using (var reader = new RfidReader())
            {
                Assert.Equal("ISO15693,ISO14443A", List(reader.SupportedProtocols));
                Assert.Equal("ISO15693,ISO14443A", List(reader.ScanProtocols));
                reader.ScanProtocols = Protocols(RfidProtocol.ISO14443A);
                Assert.Equal("ISO14443A", List(reader.ScanProtocols));
                // An empty set made from None is accepted, but Tagit is not among the supported
                // protocols and throws.
                reader.ScanProtocols = Protocols(RfidProtocol.None);
                Assert.Throws<ArgumentException>(() => reader.ScanProtocols = Protocols(RfidProtocol.Tagit));
            }
        }

        [Fact]
        public void ReadRangeAndEndMarker()
        {
            // The tag holds bytes 1 to 8, with 0xFF at index 5.
            Sim.AddTag("T1", RfidProtocol.ISO15693, 1, 2, 3, 4, 5, 0xFF, 7, 8);
            using (var reader = new RfidReader())
            {
                reader.ReserveDevice();
                // With start 2 and length 5 the window holds indexes 2 to 6, that is 3,4,5,0xFF,7;
                // the marker 0xFF cuts the data before itself, leaving 3,4,5, and Offset reports
                // the start, 2.
                reader.DataReadLength = 5;
                reader.DataReadStart = 2;
                reader.EndOfDataMarker = new byte[] { 0xFF };
                Assert.Equal(2, reader.DataReadStart);
                Assert.Equal(5, reader.DataReadLength);
                Assert.Equal(new byte[] { 0xFF }, reader.EndOfDataMarker);

                RfidTag tag = ScanOneTag(reader);
                Assert.Equal(new byte[] { 3, 4, 5 }, tag.Data);
                Assert.Equal(2, tag.Offset);
            }
        }

        [Fact]
        public void ScanAndReadTags()
        {
            Sim.AddTag("E0040100A1B2C3D4", RfidProtocol.ISO15693, 1, 2, 3);
            Sim.AddTag("04A2B3C4", RfidProtocol.ISO14443A, 9);
            using (var reader = new RfidReader())
            {
                // Only ISO15693 is scanned, so the ISO14443A tag is skipped and exactly one tag is
                // found.
                reader.ScanProtocols = Protocols(RfidProtocol.ISO15693);
                reader.StartScan();
                reader.WaitForTag(1000);
                RfidTag tag = reader.RfidTags.Cast<RfidTag>().Single();
                Assert.Equal("E0040100A1B2C3D4", tag.Id);
                Assert.Equal(RfidProtocol.ISO15693, tag.Protocol);
                Assert.Equal(new byte[] { 1, 2, 3 }, tag.Data);

                Sim.SIM_AddTag(null, RfidProtocol.None, null, 0);   // all tags leave the field
                reader.StartScan();
                Assert.Throws<TimeoutException>(() => reader.WaitForTag(50));
            }
        }

        [Fact]
        public void WriteTagAndReadBack()
        {
            Sim.AddTag("T1", RfidProtocol.ISO14443A, new byte[8]);
            using (var reader = new RfidReader())
            {
                RfidTag tag = ScanOneTag(reader);
                Assert.Equal(new byte[8], tag.Data);
                // Without an offset the write starts at 0, so 9,8,7 fill indexes 0 to 2; the next
                // write puts 5 at index 6; tag.Data then shows all eight bytes.
                reader.WriteTagData(tag, new byte[] { 9, 8, 7 });
                reader.WriteTagData(tag, new byte[] { 5 }, 6);
                Assert.Equal(new byte[] { 9, 8, 7, 0, 0, 0, 5, 0 }, tag.Data);
                // Four bytes at offset 6 would reach index 9, which is past the 8-byte memory, so
                // the write is refused.
                Assert.Throws<ArgumentException>(() => reader.WriteTagData(tag, new byte[4], 6));
            }
        }

        [Fact]
        public void CameraOptionsAndValues()
        {
            using (var camera = new Camera())
            {
                CameraOptions options = camera.SupportedOptions;
                // The options keep the order in which they were added and are looked up by their
                // Description.
                Assert.Equal("Brightness,Zoom", string.Join(",", options.Cast<CameraOption>().Select(o => o.Description)));
                CameraOption brightness = options["Brightness"];
                Assert.Equal(new[] { 0, 100, 50, 10 }, new[] { brightness.MinValue, brightness.MaxValue, brightness.DefaultValue, brightness.StepSize });
                // Two separate lookups of Brightness count as one set member, so they are equal
                // and hash the same.
                Assert.Single(new HashSet<CameraOption> { brightness, camera.SupportedOptions["Brightness"] });

                // Before any set, the value read is the default, 50.
                Assert.Equal(50, camera.GetOptionValue(brightness));
                camera.SetOptionValue(brightness, 70);
                Assert.Equal(70, camera.GetOptionValue(brightness));
                // 75 is within 0 to 100, but the write is still refused, while 70, which lies on
                // the 10-step grid, was accepted.
                Assert.Throws<ArgumentException>(() => camera.SetOptionValue(brightness, 75));
            }
        }

        [Fact]
        public void IlluminationVideoAndImageSizes()
        {
            using (var camera = new Camera())
            {
                // Resolutions come back in the order added, and the duplicate 640x480 video entry
                // appears only once.
                Assert.Equal(new[] { new Size(320, 240), new Size(160, 120) }, camera.SupportedImageFrameResolutions);
                Assert.Equal(new[] { new Size(640, 480), new Size(320, 240) }, camera.SupportedVideoFrameResolutions);
                // Rates for one size, and sizes for one rate, are both listed in the order added.
                Assert.Equal(new[] { 30f, 15f }, camera.GetSupportedVideoFrameRates(new Size(640, 480)));
                Assert.Equal(new[] { new Size(640, 480), new Size(320, 240) }, camera.GetSupportedVideoResolutionsForFrameRate(30));

                camera.IlluminationLevel = 40;
                Assert.Equal(40, camera.IlluminationLevel);
                // After the rate is set to 15, VideoSize reads 640x480, the only video size listed
                // at 15 fps.
                camera.VideoFrameRate = 15;
                Assert.Equal(15f, camera.VideoFrameRate);
                Assert.Equal(new Size(640, 480), camera.VideoSize);
                camera.ImageSize = new Size(160, 120);
                Assert.Equal(new Size(160, 120), camera.ImageSize);
                // 100x100 is not in the image resolution list, so it is rejected.
                Assert.Throws<ArgumentException>(() => camera.ImageSize = new Size(100, 100));

                Assert.False(camera.PortraitMode);
                // PortraitMode follows the device setting right away, with no new Camera object
                // needed.
                Sim.SIM_SetPortraitMode(1);
                Assert.True(camera.PortraitMode);
            }
        }

        [Fact]
        public void CaptureImageAndDelete()
        {
            using (var camera = new Camera())
            {
                // Size, illumination and brightness are set before the preview, and the captured
                // frames reflect them.
                camera.ImageSize = new Size(160, 120);
                camera.IlluminationLevel = 99;
                camera.SetOptionValue(camera.SupportedOptions["Brightness"], 0);
                camera.StartPreview();
                camera.CaptureFrame();
                camera.CaptureFrame();

                Frames frames = camera.Frames;
                Assert.Equal(2, frames.Count);
                Frame frame = frames[0];
                Assert.Equal(new Size(160, 120), frame.ImageSize);
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format24bppRgb, frame.PixelFormat);
                using (var image = (Bitmap)frame.Image)
                {
                    Assert.Equal(new Size(160, 120), image.Size);
                    // With brightness 0 and illumination 99, the left edge of row 5 is pure green
                    // and the right edge is yellow.
                    Assert.Equal(Color.FromArgb(0, 255, 0), image.GetPixel(0, 5));     // brightness 0, full light
                    Assert.Equal(Color.FromArgb(255, 255, 0), image.GetPixel(159, 5));
                }

                // Frames has to be read again to see the deletion; deleting HC_HANDLE_ALL removes
                // the rest, and Frames then becomes null rather than an empty list.
                frames.DeleteImage(0);
                Assert.Equal(1, camera.Frames.Count);
                camera.Frames.DeleteImage(HCHandleType.HC_HANDLE_ALL);
                Assert.Null(camera.Frames);
            }
        }

        [Fact]
        public void EveryButtonEventReachesItsHandlers()
        {
            // The barcode and RFID buttons scan what is presented, so BarcodesScanned and
            // RfidTagsScanned carry readers that already hold these results.
            Sim.SIM_PresentBarcode(BarcodeType.Code39, "BC-42", "");
            Sim.AddTag("TAG-7", RfidProtocol.ISO15693, 1);
            var clicks = new List<string>();
            BarcodeReader barcodeReader = null;
            RfidReader rfidReader = null;
            Camera camera = null;
            using (var buttons = new Buttons(IntPtr.Zero))
            {
                buttons.BarcodesScanned += (s, e) => barcodeReader = e.BarcodeReader;
                buttons.RfidTagsScanned += (s, e) => rfidReader = e.RfidReader;
                buttons.FramesCaptured += (s, e) => camera = e.Camera;
                buttons.BarcodeButtonClick += (s, e) => clicks.Add("Barcode");
                buttons.RfidButtonClick += (s, e) => clicks.Add("Rfid");
                buttons.CameraButtonClick += (s, e) => clicks.Add("Camera");
                buttons.MedAppButtonAClick += (s, e) => clicks.Add("A");
                buttons.MedAppButtonBClick += (s, e) => clicks.Add("B");
                buttons.MedAppButtonCClick += (s, e) => clicks.Add("C");
                buttons.MedAppButtonDClick += (s, e) => clicks.Add("D");
                buttons.MedAppButtonEClick += (s, e) => clicks.Add("E");
                buttons.MedAppButtonFClick += (s, e) => clicks.Add("F");
                buttons.AudioButtonClick += (s, e) => clicks.Add("Audio");
                // The handler is kept in a variable so the same delegate can be removed later.
                EventHandler<EventArgs> alert = (s, e) => clicks.Add("Alert");
                buttons.AlertButtonClick += alert;

                // The clicks come out in press order, which shows each press raising its event
                // within SIM_PressButton; BT_Picture maps to CameraButtonClick.
                foreach (Btn b in new[] { Btn.BT_Barcode, Btn.BT_Rfid, Btn.BT_Picture, Btn.BT_MedAppA, Btn.BT_MedAppB,
                    Btn.BT_MedAppC, Btn.BT_MedAppD, Btn.BT_MedAppE, Btn.BT_MedAppF, Btn.BT_Audio, Btn.BT_PatientAlert })
                    Sim.SIM_PressButton(b);
                Assert.Equal(new[] { "Barcode", "Rfid", "Camera", "A", "B", "C", "D", "E", "F", "Audio", "Alert" }, clicks);
                Assert.Equal("BC-42", barcodeReader.Barcodes[0].Value);
                Assert.Equal("TAG-7", rfidReader.RfidTags[0].Id);
                // A frame taken by the picture button has the first listed image resolution,
                // 320x240.
                Assert.Equal(new Size(320, 240), camera.Frames[0].ImageSize);

                // After the handler is removed, pressing the button adds nothing, and removing it
                // again throws InvalidOperationException rather than being ignored.
                buttons.AlertButtonClick -= alert;
                Sim.SIM_PressButton(Btn.BT_PatientAlert);
                Assert.Equal(11, clicks.Count);
                Assert.Throws<InvalidOperationException>(() => buttons.AlertButtonClick -= alert);
            }
        }

        [Fact]
        public void RemovingOneHandlerKeepsTheButtonsOthers()
        {
            Sim.SIM_PresentBarcode(BarcodeType.Code39, "BC-42", "");
            var got = new List<string>();
            EventHandler<BarcodeEventArgs> first = (s, e) => got.Add("first");
            EventHandler<EventArgs> click = (s, e) => got.Add("click");
            using (var buttons = new Buttons(IntPtr.Zero))
            {
                // The click handler and the first scan handler are both removed; the other scan
                // handler on the same button still runs and reads "BC-42".
                buttons.BarcodeButtonClick += click;
                buttons.BarcodesScanned += first;
                buttons.BarcodesScanned += (s, e) => got.Add(e.BarcodeReader.Barcodes[0].Value);
                buttons.BarcodesScanned -= first;
                buttons.BarcodeButtonClick -= click;
                Sim.SIM_PressButton(Btn.BT_Barcode);
                Assert.Equal(new[] { "BC-42" }, got);
            }
        }

        [Fact]
        public void KeyPressMapping()
        {
            using (var buttons = new Buttons(IntPtr.Zero))
            {
                // A key is named either by a VK_ name or by a single character; the press returns
                // the key code: 0x20 for VK_SPACE, and 'A' for "a".
                buttons.RegisterKeyPressAction(Btn.BT_Audio, "VK_SPACE");
                buttons.RegisterKeyPressAction(Btn.BT_MedAppA, "a");
                Assert.Equal(0x20, Sim.SIM_PressButton(Btn.BT_Audio));
                Assert.Equal((int)'A', Sim.SIM_PressButton(Btn.BT_MedAppA));
                // An unknown VK_ name is rejected when it is registered, not when the button is
                // pressed.
                Assert.Throws<ArgumentException>(() => buttons.RegisterKeyPressAction(Btn.BT_Audio, "VK_NOPE"));

                // Once the mapping is removed the press returns 0, and removing it a second time
                // throws.
                buttons.UnRegisterKeyPressAction(Btn.BT_Audio);
                Assert.Equal(0, Sim.SIM_PressButton(Btn.BT_Audio));
                Assert.Throws<InvalidOperationException>(() => buttons.UnRegisterKeyPressAction(Btn.BT_Audio));
            }
        }

        [Fact]
        public void StatusesBecomeExceptionsWithTheDevicesLastError()
        {
            Sim.AddTag("T1", RfidProtocol.ISO15693, 1, 2);
            using (var camera = new Camera())
            {
                CameraOption zoom = camera.SupportedOptions["Zoom"];
                // Setting all zeros withdraws zoom from the camera, so the option object fetched
                // earlier now fails, and the message names the option code 13.
                Sim.SIM_SetCameraOption(Zoom, 0, 0, 0, 0);   // the camera no longer offers it
                var unsupported = Assert.Throws<NotSupportedException>(() => camera.GetOptionValue(zoom));
                Assert.Contains("camera option 13 is not supported", unsupported.Message);
                // HC_InvalidOperation is not mapped and becomes a plain Exception
                var generic = Assert.Throws<Exception>(() => camera.CaptureFrame());
                Assert.Contains("preview", generic.Message);
            }
            using (var reader = new RfidReader())
            {
                RfidTag tag = ScanOneTag(reader);
                // All tags leave the field, so writing to the tag scanned before fails.
                Sim.SIM_AddTag(null, RfidProtocol.None, null, 0);
                Assert.Throws<InvalidOperationException>(() => reader.WriteTagData(tag, new byte[1]));   // HC_NoMoreItems
                Sim.AddTag("T2", RfidProtocol.ISO15693, 3);
                tag = ScanOneTag(reader);
                // Reading tag.Data after the release fails, because the tag is read through the
                // reader's handle, which is no longer reserved.
                reader.ReleaseDevice();
                var invalid = Assert.Throws<InvalidOperationException>(() => tag.Data);   // HC_InvalidHandle
                Assert.Contains("not a reserved RFID reader handle", invalid.Message);
            }
        }

        [Fact]
        public void LongAnswersAreFetchedAfterTargetTooSmall()
        {
            // These long answers make the first native call report its target too small, so each
            // wrapper has to fetch again with enough room.
            string longCode = new string('7', 1100), longId = new string('I', 30);
            Sim.SIM_PresentBarcode(BarcodeType.Code39, longCode, "");
            Sim.AddTag(longId, RfidProtocol.ISO15693, 1);
            for (int i = 0; i < 20; i++)
                Sim.SIM_AddResolution(0, 10 + i, 10, 0);
            using (var reader = new BarcodeReader())
            {
                reader.StartScan();
                reader.WaitForBarcode(1000);
                Assert.Equal(longCode, reader.Barcodes[0].Value);
            }
            using (var reader = new RfidReader())
                Assert.Equal(longId, ScanOneTag(reader).Id);
            using (var camera = new Camera())
                Assert.Equal(22, camera.SupportedImageFrameResolutions.Length);
        }

        [Fact]
        public void EmptyListsGiveNull()
        {
            using (var reader = new BarcodeReader())
            {
                // Barcodes is null rather than empty, both before reservation and when nothing has
                // been scanned.
                Assert.Null(reader.Barcodes);   // not reserved
                reader.ReserveDevice();
                Assert.Null(reader.Barcodes);   // nothing scanned
            }
            using (var reader = new RfidReader())
            {
                reader.ReserveDevice();
                Assert.Null(reader.RfidTags);
            }
            using (var camera = new Camera())
            {
                camera.ReserveDevice();
                Assert.Null(camera.Frames);
            }
        }

        [Fact]
        public void ValuesSetBeforeReservationApplyAtReservation()
        {
            using (var reader = new BarcodeReader())
            {
                // Values set before ReserveDevice are kept and applied when the reservation is
                // made, and read back unchanged afterwards.
                reader.MaximumLength = 9;
                reader.ReserveDevice();
                Assert.Equal(9, reader.MaximumLength);
            }
            using (var reader = new RfidReader())
            {
                reader.PreReadMode = false;
                reader.DataReadStart = 1;
                reader.EndOfDataMarker = new byte[] { 0xAB };
                reader.ReserveDevice();
                Assert.False(reader.PreReadMode);
                Assert.Equal(1, reader.DataReadStart);
                Assert.Equal(0xAB, reader.EndOfDataMarker[0]);
            }
            using (var camera = new Camera())
            {
                camera.IlluminationLevel = 20;
                camera.ImageSize = new Size(160, 120);
                camera.VideoSize = new Size(320, 240);
                camera.ReserveDevice();
                Assert.Equal(20, camera.IlluminationLevel);
                Assert.Equal(new Size(160, 120), camera.ImageSize);
                Assert.Equal(new Size(320, 240), camera.VideoSize);
            }
        }
    }
}
