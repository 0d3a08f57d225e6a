using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;

using Intel.Healthcare.Exception;
using Intel.Healthcare.Properties;


namespace Intel.Healthcare.Device
{
  /// <summary>
  /// Button device class for Intel Healthcare SDK.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The Buttons class exposes buttons on the device
  /// and events that occur when a button is pressed.<para/>
  /// 
  /// You should create an instance of this class when creating your application's
  /// form. After that, you can subscribe to any of the exposed events.<para/>
  /// </para>
  /// 
  /// See <see href="HC_DEVELOPER_GUIDE_INTERNALS.htm#Button_Handling_with_HC_SDK" target="_blank">Button Handling with HC SDK</see> in the programmer's guide for a programming task that shows how to handle buttons.
  /// </remarks>
  /// <example>
  /// The following example demonstrates how to create a class that lets you capture button
  /// presses. 
  /// <code>
  /// 
  /// using System;
  /// using System.Windows.Forms;
  /// using Intel.Healthcare;
  /// using Intel.Healthcare.Device
  /// namespace ButtonsUsingStatement
  /// {
  ///   class Program : Form
  ///   {
  ///     [STAThread]
  ///     static void Main()
  ///     {
  ///        Application.EnableVisualStyles();
  ///        Application.SetCompatibleTextRenderingDefault(false);
  ///        Application.Run(new Program());
  ///     }
  ///      
  ///     protected override void OnLoad(System.EventArgs e)
  ///     {
  ///        base.OnLoad(e);
  ///
  ///        using (Buttons myButtons = new Buttons(this.Handle))
  ///        {
  ///          myButtons.BarcodesScanned += 
  ///            new EventHandler&lt;BarcodeEventArgs&gt;(ButtonsBarcode_Acquired);
  ///
  ///          myButtons.BarcodeButtonClick += 
  ///            new EventHandler&lt;EventArgs&gt;(ButtonsBarcodeClick_Acquired);
  ///        }
  ///     }
  ///
  ///     void ButtonsBarcode_Acquired(object sender, BarcodeEventArgs e)
  ///     {
  ///      using (BarcodeReader barcodeReader = e.BarcodeReader)
  ///       {
  ///        foreach (string barcode in barcodeReader.DataStrings)
  ///         {
  ///           Console.WriteLine("Barcode = {0}\n", barcode);
  ///         }
  ///       }
  ///     }
  ///
  ///     void ButtonsBarcodeClick_Acquired(object sender, EventArgs e)
  ///     {
  ///      Console.WriteLine(" Button Barcode Clicked.");
  ///     }
  ///
  ///
  ///   }
  /// }
  /// </code>
  /// </example>
  public class Buttons : IDisposable
  {
    #region MemberData

    /// <summary>
    /// Read and set only in Dispose(bool); the events and key-press methods act the same whether or
    /// not it is set.
    /// </summary>
    private bool mIsDisposed;
    /// <summary>
    /// Every native call takes this field by ref, so the native side may write a different handle
    /// back into it, and all later registrations then use that value.
    /// </summary>
    private IntPtr mWindowHandle = IntPtr.Zero;

    /// <summary>
    /// One list per event. The dispatcher casts each entry to its event's handler type, so each
    /// list may hold only handlers of that type; the typed add accessors keep it that way.
    /// </summary>
    private ArrayList mBarcodeAcquiredList = new ArrayList();
    private ArrayList mRfidAcquiredList = new ArrayList();
    private ArrayList mPictureAcquiredList = new ArrayList();

    /// <summary>
    /// Click lists are also used on data presses: a barcode, RFID or camera callback raises the
    /// data list first and then the matching click list.
    /// </summary>
    private ArrayList mBarcodeClickList = new ArrayList();
    private ArrayList mRfidClickList = new ArrayList();
    private ArrayList mPictureClickList = new ArrayList();

    private ArrayList mMedAppAClickList = new ArrayList();
    private ArrayList mMedAppBClickList = new ArrayList();
    private ArrayList mMedAppCClickList = new ArrayList();
    private ArrayList mMedAppDClickList = new ArrayList();
    private ArrayList mMedAppEClickList = new ArrayList();
    private ArrayList mMedAppFClickList = new ArrayList();

    private ArrayList mAlertClickList = new ArrayList();
    private ArrayList mAudioClickList = new ArrayList();

    /// <summary>
    /// The native side keeps the function pointer made from this delegate. Holding the delegate in
    /// a field keeps it reachable as long as this instance is; a delegate built inline at each call
    /// could be collected while the native side still calls it. One delegate serves every button,
    /// and the instance comes back as the userData argument.
    /// </summary>
    private HCButtonProc ButtonProcDelegate =
      new HCButtonProc(ButtonCallback);

    /// <summary>
    /// This instance as the native userData. A class cannot be marshalled, so it goes through
    /// native code as a GCHandle, which also keeps the instance and its delegate alive.
    /// </summary>
    private GCHandle mSelfHandle;

    #endregion


    #region events

    /// <summary>
    /// An event that is raised when a barcode button has been clicked and a barcode scan is detected.
    /// </summary>
    public event EventHandler<BarcodeEventArgs> BarcodesScanned
    {
      // Registers natively first. The helper returns true or throws, so a failed registration
      // throws out of the += and the handler is never listed.
      add
      {
        if (DoRegisterActionCallback(HCButtonType.BT_Barcode))
          mBarcodeAcquiredList.Add(value);
      }

      // ArrayList.Remove drops only the first equal entry and does nothing when there is none. An
      // unchanged count therefore means the handler was never added, and that case throws before
      // any native call.
      remove
      {
        int itemCount = mBarcodeAcquiredList.Count;
        mBarcodeAcquiredList.Remove(value);
        if (mBarcodeAcquiredList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        // The native unregister gets only the button type and window handle and drops every
        // registration of that button, so it runs only once no handler remains here or in the click
        // list for the same button. If it throws, the handler is already out of the list.
        if (mBarcodeAcquiredList.Count == 0 && mBarcodeClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Barcode);
      }

    }

    /// <summary>
    /// An event that is raised when the RFID button has been clicked and an RFID scan is detected.
    /// </summary>
    public event EventHandler<RfidEventArgs> RfidTagsScanned
    {
      add
      {
        if (DoRegisterActionCallback(HCButtonType.BT_Rfid))
          mRfidAcquiredList.Add(value);
      }

      remove
      {
        int itemCount = mRfidAcquiredList.Count;
        mRfidAcquiredList.Remove(value);
        if (mRfidAcquiredList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mRfidAcquiredList.Count == 0 && mRfidClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Rfid);
      }

    }

    /// <summary>
    /// An event that is raised when the camera button has been clicked and an image capture is detected.
    /// </summary>
    public event EventHandler<CameraEventArgs> FramesCaptured
    {
      add
      {
        if (DoRegisterActionCallback(HCButtonType.BT_Picture))
          mPictureAcquiredList.Add(value);
      }

      remove
      {
        int itemCount = mPictureAcquiredList.Count;
        mPictureAcquiredList.Remove(value);
        if (mPictureAcquiredList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mPictureAcquiredList.Count == 0 && mPictureClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Picture);
      }

    }

    /// <summary>
    /// Occurs when the barcode button is clicked on the device on-screen keypad or physical keypad.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases like adding an inforamation bar or status
    /// bar where it is possible to begin and complete the barcode specific operation without the barcode scanner ever being used
    /// </remarks>
    public event EventHandler<EventArgs> BarcodeButtonClick
    {
      add
      {
        // Same button type as BarcodesScanned, but registered with BA_CallbackNoData, so the two
        // events send the same button with different action values.
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_Barcode))
          mBarcodeClickList.Add(value);
      }

      remove
      {
        int itemCount = mBarcodeClickList.Count;
        mBarcodeClickList.Remove(value);
        if (mBarcodeClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        // Issues the same BT_Barcode unregister that a BarcodesScanned removal issues, and likewise
        // only once neither list holds a handler, so the scan event keeps its registration.
        if (mBarcodeAcquiredList.Count == 0 && mBarcodeClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Barcode);
      }

    }

    /// <summary>
    /// Occurs when the RFID button is clicked on the device on-screen keypad or physical keypad.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases like adding an inforamation bar or status
    /// bar where it is possible to begin and complete the RFID specific operation without the RFID scanner ever being used
    /// </remarks>
    public event EventHandler<EventArgs> RfidButtonClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_Rfid))
          mRfidClickList.Add(value);
      }

      remove
      {
        int itemCount = mRfidClickList.Count;
        mRfidClickList.Remove(value);
        if (mRfidClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mRfidAcquiredList.Count == 0 && mRfidClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Rfid);
      }

    }

    /// <summary>
    /// Occurs when the camera button is clicked on the device on-screen keypad or physical keypad.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases like adding an inforamation bar or status
    /// bar where it is possible to begin and complete the camera specific operation without the camera ever being used
    /// </remarks>
    public event EventHandler<EventArgs> CameraButtonClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_Picture))
          mPictureClickList.Add(value);
      }

      remove
      {
        int itemCount = mPictureClickList.Count;
        mPictureClickList.Remove(value);
        if (mPictureClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mPictureAcquiredList.Count == 0 && mPictureClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Picture);
      }

    }

    /// <summary>
    /// Occurs when the MedAppA button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonAClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppA))
          mMedAppAClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppAClickList.Count;
        mMedAppAClickList.Remove(value);
        if (mMedAppAClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppAClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppA);
      }

    }

    /// <summary>
    /// Occurs when the MedAppB button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonBClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppB))
          mMedAppBClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppBClickList.Count;
        mMedAppBClickList.Remove(value);
        if (mMedAppBClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppBClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppB);
      }

    }

    /// <summary>
    /// Occurs when the MedAppC button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonCClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppC))
          mMedAppCClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppCClickList.Count;
        mMedAppCClickList.Remove(value);
        if (mMedAppCClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppCClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppC);
      }

    }

    /// <summary>
    /// Occurs when the MedAppD button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonDClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppD))
          mMedAppDClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppDClickList.Count;
        mMedAppDClickList.Remove(value);
        if (mMedAppDClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppDClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppD);
      }

    }

    /// <summary>
    /// Occurs when the MedAppE button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonEClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppE))
          mMedAppEClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppEClickList.Count;
        mMedAppEClickList.Remove(value);
        if (mMedAppEClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppEClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppE);
      }

    }

    /// <summary>
    /// Occurs when the MedAppF button is clicked on the device on-screen keypad or physical keypad if any.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the button is clicked on the on-screen device keypad or physical keypad can be useful in cases where an application
    /// uses operations outside the ordinary annotation and RFID use cases.  With these buttons, an application can tie in to a particular menu item or page of a
    /// menu rather than the button explicitly being tied to a specific device.  Mobile medication administration is a use case in point.
    /// An application that uses this button could define its right arrow key on its on-screen keypad as MedAppA and the left arrow key as MedAppB.
    /// Then the device's keypad and the SDK provides a convenient way to tie these arrow keys to the actions, in this example, of navigating through a patient's
    /// voluminous medication list.
    /// </remarks>
    public event EventHandler<EventArgs> MedAppButtonFClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_MedAppF))
          mMedAppFClickList.Add(value);
      }

      remove
      {
        int itemCount = mMedAppFClickList.Count;
        mMedAppFClickList.Remove(value);
        if (mMedAppFClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mMedAppFClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_MedAppF);
      }

    }
    
    /// <summary>
    /// Raised when the Audio button is clicked on the device on-screen keypad or physical keypad.
    /// </summary>
    /// <remarks>
    /// Registering for an event when the audio button is clicked on the physical keypad can be useful in cases where there is no audio functionality present on the device.
    /// One example is a scanner that provides a dedicated key that would normally start the RFID scanner.  The application may
    /// subscribe to the click event of the audio button may use this event as a trigger to override other default functionality.  In the
    /// until device manufacturer's default reaction to button clicks takes place, the application may launch another form 
    /// that lets the clinician speak addendums to existing medications or diet, and so on.
    /// </remarks>
    public event EventHandler<EventArgs> AudioButtonClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_Audio))
          mAudioClickList.Add(value);
      }

      remove
      {
        int itemCount = mAudioClickList.Count;
        mAudioClickList.Remove(value);
        if (mAudioClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mAudioClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_Audio);
      }

    }

    /// <summary>
    /// Raised when the Patient Alert button is clicked on the device.
    /// </summary>
    public event EventHandler<EventArgs> AlertButtonClick
    {
      add
      {
        if (DoRegisterActionCallbackNoData(HCButtonType.BT_PatientAlert))
          mAlertClickList.Add(value);
      }

      remove
      {
        int itemCount = mAlertClickList.Count;
        mAlertClickList.Remove(value);
        if (mAlertClickList.Count != itemCount - 1)
          throw new System.InvalidOperationException(Resources.unableUnRegBtnCallback);

        if (mAlertClickList.Count == 0)
          DoUnregisterAction(HCButtonType.BT_PatientAlert);
      }

    }

    #endregion

    #region public methods


    /// <summary>
    /// Constructor for buttons object. 
    /// You pass a window handle to the buttons class to enable SDK communication.
    /// </summary>
    /// <remarks>
    /// You must pass a valid Windows handle for the constructor to be successful and report button events back to your application. 
    /// If the constructor fails, the most likely cause is that you passed an invalid window handle.
    /// </remarks>
    /// <param name="windowHandle">Pass in a windows handle (HWND / void * / System.IntPtr).</param>

    public Buttons(IntPtr windowHandle)
    {
      mWindowHandle = windowHandle;

      VersionInfo versionInfo = new VersionInfo();

      // Throws before any event can register. The finalizer still runs on an instance whose
      // constructor threw.
      if (!versionInfo.IsVersionCompatibleWithSDK())
      {
        throw new VersionIncompatiblityException(
            string.Format(
                CultureInfo.InvariantCulture,
                Resources.versionIncompatiblityExceptionMessage
                )
            );
      }
      mSelfHandle = GCHandle.Alloc(this);
    }


    /// <summary>
    /// Destructor.
    /// </summary>
    ~Buttons()
    {
      // This also runs for an instance whose constructor threw, so Dispose(false) must not assume
      // any registration exists.
      Dispose(false);
    }


    /// <summary>
    /// Dispose method.
    /// </summary>

    public void Dispose()
    {
      Dispose(true);
      // Dispose(true) has already run, so the finalizer is suppressed and Dispose(false) is not
      // run again.
      GC.SuppressFinalize(this);
    }

    

    /// <summary>
    /// Chains mapping of the specified device button to an accelerator key.
    /// </summary>
    /// <remarks>
    /// See <see href="HC_DEVELOPER_GUIDE_INTERNALS.htm#Using_Accelerator_Keystrokes_with_the_Windows_Messaging_System" target="_blank">Using Accelerator Keystrokes with the Windows Messaging System</see> in the programmer's guide for a programming task that lets you map a button to an accelerator key.
    /// </remarks>
    /// <param name="btnType">The button to map to the accelerator key. This can be one of the following:<br/>
    /// 
    /// <list type="bullet">
    ///     <item>BT_Barcode</item>
    ///     <item>BT_Rfid</item>
    ///     <item>BT_Picture</item>
    ///     <item>BT_MedAppA</item>
    ///     <item>BT_MedAppB</item>
    ///     <item>BT_MedAppC</item>
    ///     <item>BT_MedAppD</item>
    ///     <item>BT_MedAppE</item>
    ///     <item>BT_MedAppF</item>
    ///     <item>BT_Audio</item>
    ///     <item>BT_BlueTooth</item>
    ///     <item>BT_WiFi</item>
    /// </list>
    /// </param>
    /// <param name="inputValue">The key. You can pass this in either as a symbol or as a 
    /// wide char in hex format. For example "VK_SPACE" or "\u0020" or
    /// <code>
    /// 
    /// <![CDATA[++++++++++++++++++++++++++Map BT_Audio to VK_SPACE ++++++++++++++++++
    /// #include <windows.h>
    /// #include <stdio.h>
    /// #include <string.h>
    /// 
    /// int 
    /// AudioButtonCallback
    /// (
    ///     HCButtonType_t btnType,
    ///     int32_t buttonExtra,
    ///     void * capturedData,
    ///     int32_t sizeBytes
    /// )
    /// {
    ///     printf("Got Audio Button Callback.\n");
    /// 
    /// }
    /// 
    /// 
    /// int __stdcall
    /// WinMain(HINSTANCE hInstance, HINSTANCE hPrevInstance, LPTSTR lpCmdLine, int nCmdShow) {
    ///    HCButtonType_t button;
    ///    HCStatus_t ret;
    ///    HANDLE attachEvent;
    ///
    ///    attachEvent = BC_CreateAttachEvent();
    ///    if (INVALID_HANDLE_VALUE == attachEvent) {
    ///        printf("Cannot create attach event.\n");
    ///        return 0;
    ///     }
    /// 
    ///    if(BC_Attach(HC_AllDevices, attachEvent) < 0) {
    ///        printf("ERROR: Device attach failed.\n");
    ///        return 0;
    ///    }
    /// 
    ///    /*  Map Audio button press to space key
    ///    Note: Here we are not passing a valid window handle.
    ///    That requires that HeartBeat be running and be running with administrator privilege.
    /// 
    ///    Also note that his call to retrieve and valid window handle shown below must be called with
    ///    administrator privilege.
    ///        
    ///    if (HC_POINTER_NOT_NULL(pWindow) && HC_POINTER_IS_NULL(*pWindow)) {
    ///        ret = CC_GetHeartbeatWindowDispatchHandle(pWindow);
    ///    }
    ///    Also HeartBeat must be running with administrator privilege! For this you must start the tDevDefaultApp.exe and not the executable you made.
    /// 
    ///    */
    ///    if(BN_RegisterKeyPressAction(BT_Audio, NULL , L"VK_SPACE" , NULL, NULL) < 0) {
    ///        printf("Couldn't register Action.\n");
    ///        return 0;
    ///    }
    /// 
    ///    if(BN_RegisterAction(BT_Audio, NULL, BA_Callback, AudioButtonCallback, NULL) < 0) {
    ///        printf("Couldn't register Action.\n");
    ///        return 0;
    ///    }
    /// 
    ///    while(1)
    ///        Sleep(4000);
    /// 
    ///    return 0;
    /// }
    /// 
    /// ]]>
    /// </code>
    /// </param>   
    
    public void RegisterKeyPressAction(HCButtonType btnType, string inputValue)
    {

      // The key name is marshaled as UTF-16, for example "VK_SPACE". Only HC_Ok counts as success.
      HCStatus hcStatus = NativeMethods.BN_RegisterKeyPressAction(
        btnType, ref mWindowHandle, inputValue);

      // Each known failing status maps to its own exception type. Any other status becomes
      // ApplicationException with ", status was: " and the status name appended.
      if (hcStatus != HCStatus.HC_Ok)
      {
        if (hcStatus == HCStatus.HC_InvalidParameter)
        {
          throw new System.ArgumentException(Resources.unableRegKeyPress, "btnType");
        }
        else if (hcStatus == HCStatus.HC_InterprocessCommunicationFailed)
        {
          throw new InterprocessCommunicationException(
              Resources.interprocessCommunicationFailedMessage
            );
        }
        else if (hcStatus == HCStatus.HC_InvalidOperation)
        {
          throw new System.InvalidOperationException(Resources.unableRegKeyPress);
        }
        else
        {
          throw new System.ApplicationException(Resources.unableRegKeyPress  +
                                                ", status was: " + hcStatus.ToString());
        }
      }

    }

    /// <summary>
    /// Removes the mapping of the previously mapped device button to an accelerator keystroke.
    /// </summary>
    /// <remarks>
    /// See <see href="HC_DEVELOPER_GUIDE_INTERNALS.htm#Using_Accelerator_Keystrokes_with_the_Windows_Messaging_System" target="_blank">Using Accelerator Keystrokes with the Windows Messaging System</see> in the programmer's guide for a programming task that lets you unmap a button from an accelerator key.
    /// </remarks>
    /// <param name="objHCbuttonType">The button for which you want to remove the mapped key press action.
    /// This can be one of:
    /// <list type="bullet">
    ///     <item>BT_Barcode</item>
    ///     <item>BT_Rfid</item>
    ///     <item>BT_Picture</item>
    ///     <item>BT_MedAppA</item>
    ///     <item>BT_MedAppB</item>
    ///     <item>BT_MedAppC</item>
    ///     <item>BT_MedAppD</item>
    ///     <item>BT_MedAppE</item>
    ///     <item>BT_MedAppF</item>
    ///     <item>BT_Audio</item>
    ///     <item>BT_BlueTooth</item>
    ///     <item>BT_WiFi</item>
    /// </list>
    /// </param>     
 
    public void UnRegisterKeyPressAction(HCButtonType objHCbuttonType)
    {
      // Uses the same native unregister as the event remove accessors. It leaves the handler lists
      // untouched, so handlers subscribed for this button stay listed.
      DoUnregisterAction(objHCbuttonType);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Returns true or throws, never false, so the callers' bool checks always pass. The fallback
    /// ApplicationException here does not carry the status name, unlike the register helpers.
    /// </summary>
    private bool DoUnregisterAction(HCButtonType btnType)
    {
      HCStatus hcStatus = NativeMethods.BN_UnregisterAction(
        btnType, ref mWindowHandle);

      if (hcStatus != HCStatus.HC_Ok)
      {
        if (hcStatus == HCStatus.HC_InvalidParameter)
        {
          throw new System.ArgumentException(Resources.unableUnRegBtnCallback, "btnType");
        }
        else if (hcStatus == HCStatus.HC_InterprocessCommunicationFailed)
        {
          throw new InterprocessCommunicationException(
              Resources.interprocessCommunicationFailedMessage
            );
        }
        else if (hcStatus == HCStatus.HC_InvalidOperation)
        {
          throw new System.InvalidOperationException(
              Resources.unableUnRegBtnCallback
            );
        }
        else
        {
          throw new System.ApplicationException(
              Resources.unableUnRegBtnCallback
            );
        }

      }

      return true;

    }

    /// <summary>
    /// Registers with BA_Callback, the action whose callback carries captured data. Passing this as
    /// user data is how the static ButtonCallback gets the instance back. Returns true or throws.
    /// </summary>
    private bool DoRegisterActionCallback(HCButtonType btnType)
    {
      HCStatus hcStatus = NativeMethods.BN_RegisterAction(
        btnType, ref mWindowHandle,
        HCButtonAction.BA_Callback, ButtonProcDelegate, GCHandle.ToIntPtr(mSelfHandle));

      if (hcStatus != HCStatus.HC_Ok)
      {
        if (hcStatus == HCStatus.HC_InvalidParameter)
        {
          throw new System.ArgumentException(Resources.unableRegBtnCallback, "btnType");
        }
        else if (hcStatus == HCStatus.HC_InterprocessCommunicationFailed)
        {
          throw new InterprocessCommunicationException(
              Resources.interprocessCommunicationFailedMessage
            );
        }
        else if (hcStatus == HCStatus.HC_InvalidOperation)
        {
          throw new System.InvalidOperationException(Resources.unableRegBtnCallback);
        }
        else
        {
          throw new System.ApplicationException(Resources.unableRegBtnCallback +
                                                ", status was: " + hcStatus.ToString());
        }
      }

      return true;
    }


    /// <summary>
    /// Same as DoRegisterActionCallback but with BA_CallbackNoData, for the click events that carry
    /// no captured data.
    /// </summary>
    private bool DoRegisterActionCallbackNoData(HCButtonType btnType)
    {
      HCStatus hcStatus = NativeMethods.BN_RegisterAction(
        btnType, ref mWindowHandle,
        HCButtonAction.BA_CallbackNoData, ButtonProcDelegate, GCHandle.ToIntPtr(mSelfHandle));

      if (hcStatus != HCStatus.HC_Ok)
      {
        if (hcStatus == HCStatus.HC_InvalidParameter)
        {
          throw new System.ArgumentException(Resources.unableRegBtnCallback, "btnType");
        }
        else if (hcStatus == HCStatus.HC_InterprocessCommunicationFailed)
        {
          throw new InterprocessCommunicationException(
              Resources.interprocessCommunicationFailedMessage
            );
        }
        else if (hcStatus == HCStatus.HC_InvalidOperation)
        {
          throw new System.InvalidOperationException(Resources.unableRegBtnCallback);
        }
        else
        {
          throw new System.ApplicationException(Resources.unableRegBtnCallback +
                                                ", status was: " + hcStatus.ToString());
        }
      }

      return true;
    }

    private void Dispose(bool disposing)
    {
      if (!mIsDisposed)
      {
      }
      mIsDisposed = true;
    }

    #endregion

    #region enums
    ///<summary>
    ///  Button identifiers used to describe the button
    ///</summary>
    public enum HCButtonType
    {
        /// <summary>Not used.</summary>
        None = 0,
        /// <summary>Barcode button.</summary>
        BT_Barcode,
        /// <summary>Radio frequency identification (RFID) button.</summary>
        BT_Rfid,
        /// <summary>Picture button.</summary>
        BT_Picture,
        /// <summary>Medication application A button.</summary>
        BT_MedAppA,
        /// <summary>Medication application B button.</summary>
        BT_MedAppB,
        /// <summary>Medication application C button.</summary>
        BT_MedAppC,
        /// <summary>Medication application D button.</summary>
        BT_MedAppD,
        /// <summary>Medication application E button.</summary>
        BT_MedAppE,
        /// <summary>Medication application F button.</summary>
        BT_MedAppF,
        /// <summary>Audio button.</summary>
        BT_Audio,
        /// <summary>Wireless Bluetooth button (not used by SDK).</summary>
        BT_BlueTooth,
        /// <summary>Wi-Fi controller button (not used by SDK).</summary>
        BT_WiFi,
        /// <summary>Patient Alert button.</summary>
        BT_PatientAlert
    };

    #endregion
    #region constants

    /// <summary>
    /// Sent to the native side as integers: BA_Callback 1, BA_Default 2, BA_CallbackNoData 3,
    /// BA_KeyPress 4. Reordering or inserting members changes what the native side receives.
    /// </summary>
    private enum HCButtonAction
    {
        /// <summary>Indicates a callback will be called on button use.</summary>
        BA_Callback = 1,

        /// <summary>
        /// Indicates the other actions (Callback, NoData) should return
        /// to the default action for that button.
        /// </summary>
        BA_Default,

        /// <summary>
        /// Indicates a callback will be called on button use, however
        /// no data is available.
        /// </summary>
        BA_CallbackNoData,

        /// <summary>
        /// Used with BT_KeyMap devices to signal the device to generate
        /// a KeyStroke on a button press, instead of sending a message.
        /// </summary>
        BA_KeyPress,
    };

    #endregion

    #region delegates

    /// <summary>
    /// Must match the native callback signature parameter for parameter. No
    /// UnmanagedFunctionPointer attribute is given, so the platform default calling convention
    /// applies. ButtonCallback returns 0 after dispatch and -1 when it rejects a call.
    /// </summary>
    private delegate int HCButtonProc(
        HCButtonType btnType,
        int buttonExtra,
        IntPtr capturedData,
        int sizeBytes,
        IntPtr userData
        );


    #endregion


    #region native methods and types

    /// <summary>
    /// No CallingConvention or CharSet is set, so DllImport defaults apply; the one string
    /// parameter is marshaled explicitly.
    /// </summary>
    private class NativeMethods
    {
      #region native methods P/Invoke

      [DllImport("IntelHealthcareSDK.dll",
         EntryPoint = "BN_RegisterAction")]
      public static extern HCStatus
        BN_RegisterAction(
        HCButtonType buttonType,
        ref IntPtr panel,
        HCButtonAction buttonAction,
        HCButtonProc buttonProc,
        IntPtr userData);

      [DllImport("IntelHealthcareSDK.dll",
         EntryPoint = "BN_UnregisterAction")]
      public static extern HCStatus
        BN_UnregisterAction(
        HCButtonType buttonType,
        ref IntPtr panel);

      /// <summary>
      /// timeoutMS is in milliseconds; the dispatch methods pass 10000, that is 10 seconds.
      /// </summary>
      [DllImport("IntelHealthcareSDK.dll",
         EntryPoint = "BN_RedeemDeviceToken")]
      public static extern HCStatus
        BN_RedeemDeviceToken(
        UInt32 deviceToken,
        ref IntPtr deviceHandle,
        UInt32 timeoutMS);

      /// <summary>
      /// LPWStr sends the key name as a wide UTF-16 string, as in L"VK_SPACE" in the native
      /// example.
      /// </summary>
      [DllImport("IntelHealthcareSDK.dll",
        EntryPoint = "BN_RegisterKeyPressAction")]
      public static extern HCStatus
        BN_RegisterKeyPressAction(
        HCButtonType buttonType,
        ref IntPtr panel,
        [MarshalAs(UnmanagedType.LPWStr)]string inputString);

      #endregion
    }

    #endregion 

    #region structs

    /// <summary>
    /// Field order mirrors the native header and relies on the default sequential layout of
    /// structs. Eight 4-byte fields make 32 bytes, so btnCapData starts at offset 32 on both 32-bit
    /// and 64-bit; ButtonCallbackData_t is 36 bytes on x86 and 40 on x64.
    /// </summary>
    private struct ButtonCallbackDataHeader_t
    {
      public uint completeSize;    // Size including variable-sized fields
      public uint headerSize;      // sizeof(ButtonCallbackDataHeader_t)
      public uint headerVersion;   // Reserved for future versions
      public uint deviceToken;     // pass to BN_RedeemDeviceToken or BD_RedeemDeviceHandle
      public uint rfu1;            // Align on 8-byte boundary.
      public uint rfu2;            // Set to 0
      public uint rfu3;            // Set to 0
      public uint rfu4;            // Set to 0
    }

    /// <summary>
    /// After PtrToStructure, only btnCapDataHdr.deviceToken is read from this.
    /// </summary>
    private struct ButtonCallbackData_t
    {
      public ButtonCallbackDataHeader_t btnCapDataHdr;
      public IntPtr btnCapData;
    }

    #endregion


    #region callback and callback methods

    /// <summary>
    /// Static so that one delegate serves all instances. The type check is an exact match, so an
    /// instance of a class derived from Buttons is rejected with -1, the same as null.
    /// </summary>
    private static int
        ButtonCallback(
          HCButtonType btnType,
          int buttonExtra,
          IntPtr capturedData,
          int sizeBytes,
          IntPtr userDataHandle)
    {
      Buttons userData = (IntPtr.Zero == userDataHandle) ? null :
        GCHandle.FromIntPtr(userDataHandle).Target as Buttons;
      if ((userData == null) ||
          (!userData.GetType().Equals(typeof(Buttons))))
      {
        return -1;
      }

      // btnType arrives as the raw native integer: None 0, BT_Barcode 1 through BT_MedAppF 9,
      // BT_Audio 10, BT_BlueTooth 11, BT_WiFi 12, BT_PatientAlert 13. The enum order must keep
      // these numbers.
      switch (btnType)
      {
        case HCButtonType.BT_Barcode:
          {
            // Data events run before click events. When capturedData is zero, data events are
            // skipped inside the call, but click events still fire.
            userData.FireBarcodeScannedEvents(capturedData);
            // BarcodeButtonClick handlers fire on every BT_Barcode callback, whichever action it
            // was registered with.
            userData.FireClickEvents(userData.mBarcodeClickList);
          }
          break;

        case HCButtonType.BT_Rfid:
          {
            userData.FireRfidScannedEvents(capturedData);
            userData.FireClickEvents(userData.mRfidClickList);
          }
          break;

        case HCButtonType.BT_Picture:
          {
            userData.FireFramesCapturedEvents(capturedData);
            userData.FireClickEvents(userData.mPictureClickList);
          }
          break;

        case HCButtonType.BT_MedAppA:
          {
            userData.FireClickEvents(userData.mMedAppAClickList);
          }
          break;

        case HCButtonType.BT_MedAppB:
          {
            userData.FireClickEvents(userData.mMedAppBClickList);
          }
          break;

        case HCButtonType.BT_MedAppC:
          {
            userData.FireClickEvents(userData.mMedAppCClickList);
          }
          break;

        case HCButtonType.BT_MedAppD:
          {
            userData.FireClickEvents(userData.mMedAppDClickList);
          }
          break;

        case HCButtonType.BT_MedAppE:
          {
            userData.FireClickEvents(userData.mMedAppEClickList);
          }
          break;

        case HCButtonType.BT_MedAppF:
          {
            userData.FireClickEvents(userData.mMedAppFClickList);
          }
          break;

        case HCButtonType.BT_Audio:
          {
            userData.FireClickEvents(userData.mAudioClickList);
          }
          break;

        case HCButtonType.BT_PatientAlert:
          {
            userData.FireClickEvents(userData.mAlertClickList);
          }
          break;

        // None, BT_BlueTooth, BT_WiFi and any unknown value return -1 without raising anything.
        default:
          return (-1);
      }

      return (0);
    }


    private void
    FireClickEvents(ArrayList evtHandList)
    {
      // Subscribing or unsubscribing from inside a handler modifies the ArrayList during foreach,
      // and its enumerator then throws InvalidOperationException. A handler that throws stops the
      // handlers after it.
      if ((evtHandList != null) && (0 < evtHandList.Count))
      {
        foreach (EventHandler<EventArgs> evt in evtHandList)
        {
          evt(this, new EventArgs());
        }
      }
    }


    private void
    FireBarcodeScannedEvents(IntPtr capturedData)
    {
      // Without captured data there is no device token, so no data event can be raised.
      if (IntPtr.Zero == capturedData)
      {
        return;
      }

      ButtonCallbackData_t btnCapData =
        (ButtonCallbackData_t)Marshal.PtrToStructure(capturedData,
        typeof(ButtonCallbackData_t));

      // The token is redeemed only when a handler is listed, and only once per press.
      if (mBarcodeAcquiredList != null && 0 < mBarcodeAcquiredList.Count)
      {
        IntPtr barcodeHandle = IntPtr.Zero;

        // Redeem the device token for a device handle that the application
        // can use to read the barcode data; without one no handler is raised.
        if (NativeMethods.BN_RedeemDeviceToken(
            btnCapData.btnCapDataHdr.deviceToken,
            ref barcodeHandle, 10000
            ) != HCStatus.HC_Ok)
          return;

        foreach (EventHandler<BarcodeEventArgs> evt in mBarcodeAcquiredList)
        {
          // Each handler gets its own BarcodeReader, and all of them wrap the same redeemed
          // handle.
          evt(this, new BarcodeEventArgs(new BarcodeReader(barcodeHandle)));
        }
      }
    }

    private void
    FireRfidScannedEvents(IntPtr capturedData)
    {
      if (IntPtr.Zero == capturedData)
      {
        return;
      }

      ButtonCallbackData_t btnCapData =
        (ButtonCallbackData_t)Marshal.PtrToStructure(capturedData,
        typeof(ButtonCallbackData_t));

      // Same sequence as for barcodes: one redeem per press, then one RfidReader per handler over
      // the shared handle.
      if (mRfidAcquiredList != null && 0 < mRfidAcquiredList.Count)
      {
        IntPtr rfidHandle = IntPtr.Zero;

        // Redeem the device token for a device handle that the application
        // can use to read the RFID tag data; without one no handler is raised.
        if (NativeMethods.BN_RedeemDeviceToken(
            btnCapData.btnCapDataHdr.deviceToken,
            ref rfidHandle, 10000
            ) != HCStatus.HC_Ok)
          return;

        foreach (EventHandler<RfidEventArgs> evt in mRfidAcquiredList)
        {
          evt(this, new RfidEventArgs(new RfidReader(rfidHandle)));
        }
      }
    }


    private void
    FireFramesCapturedEvents(IntPtr capturedData)
    {
      if (IntPtr.Zero == capturedData)
      {
        return;
      }

      ButtonCallbackData_t btnCapData =
        (ButtonCallbackData_t)Marshal.PtrToStructure(capturedData,
        typeof(ButtonCallbackData_t));

      // Same sequence as for barcodes: one redeem per press, then one Camera per handler over the
      // shared handle.
      if (mPictureAcquiredList != null && 0 < mPictureAcquiredList.Count)
      {
        IntPtr cameraHandle = IntPtr.Zero;

        // Redeem the device token for a device handle that the application
        // can use to read the captured image data; without one no handler is raised.
        if (NativeMethods.BN_RedeemDeviceToken(
          btnCapData.btnCapDataHdr.deviceToken,
          ref cameraHandle, 10000
          ) != HCStatus.HC_Ok)
          return;

        foreach (EventHandler<CameraEventArgs> evt in mPictureAcquiredList)
        {
          evt(this, new CameraEventArgs(new Camera(cameraHandle)));
        }
      }
    }

    #endregion
   }
}
