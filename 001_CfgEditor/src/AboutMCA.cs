/*
 * Shows an About dialog that reads the installed product name and packed version from the registry
 * and lists the file versions of a fixed set of components found beside the running program. The
 * constructor builds the controls, and the Load handler wired there then fills them. Load sets the
 * text from resource strings, decodes the registry version into service pack, major and minor
 * parts, and walks componentList, adding one formatted line for each file that exists. When a
 * registry model value marks the machine as an F5, component names are shown with "healthcare"
 * removed.
 */
namespace CfgEditor
{
	using System.Windows.Forms;
	using System;
	using System.Drawing;
	using System.IO;
	using Microsoft.Win32;
	using System.Diagnostics;
	using System.Text.RegularExpressions;

	internal class AboutMCA : Form 
	{
		#region MCA APP VERSION

		/// <summary>
		/// Key under LocalMachine whose Model value names the device; only MotionF5ModelData is
		/// tested against it.
		/// </summary>
		const string MotionF5DashboardKey = "SOFTWARE\\Motion Computing\\Motion Dashboard";
		const string MotionModel = "Model";
		const string MotionF5ModelData = "MC-F5";
        const string MotionC5ModelData = "MC-C5";

		/// <summary>
		/// Key under LocalMachine holding the product, version and build values that Load turns
		/// into the product line.
		/// </summary>
		const string MCAAppKey		 = "SOFTWARE\\Intel\\HealthcareSDK";
		const string MCAProduct		 = "product";
		const string MCAVersion		 = "version";
		const string MCABuild		 = "build";


		#endregion MCA APP VERSION

		#region Controls

		private System.ComponentModel.IContainer components = null;
		private TextBox textBoxDescription;
		private Button okButton;
		private TextBox label1;
		private PictureBox pictureBox1;
		private TextBox textBox1;
		private Label labelProductName;
		private TextBox compvertxtbox;

		#endregion Controls

		#region Constructor

		public AboutMCA ()
		{
			InitializeComponent ();
		}

		#endregion Constructor

		#region Event Handlers

		private void AboutMCA_Load (object sender, System.EventArgs e) 
		{
			Text			=	Resources.IDS_ABOUTBOXTITLE;

			#region MCA Version

			string strTemp = null;

			RegistryKey prodKey = Registry.LocalMachine.OpenSubKey (MCAAppKey);
			if (prodKey != null) 
			{

				string prodName	= prodKey.GetValue (MCAProduct).ToString ();

				// The version value is read as a decimal string and treated as a packed 32-bit
				// number whose parts are pulled out by the masks below.
				uint intProductVer	= 	UInt32.Parse (prodKey.GetValue (MCAVersion).ToString ());
				
				// Example: a stored "131331" is 0x00020103, giving major 1 (bits 8 to 15), minor 3
				// (low 8 bits) and spkg 2 (top 16 bits). The format receives name, spkg, major,
				// minor and build in that order.
				uint major	=	(intProductVer & 0xFF00) >> 8;
				uint	minor	=	intProductVer & 0xFF;
				uint spkg	=	(intProductVer & 0xFFFF0000) >> 16;
				uint build	=	UInt32.Parse (prodKey.GetValue (MCABuild).ToString ());

				strTemp  = string.Format (Resources.IDS_ABOUTBOX_PRODUCTLABEL, 
										prodName, 
										spkg, 
										major,
										minor,
										build);

				prodKey.Close ();
			}

			textBox1.Text = strTemp;
			
			#endregion MCA Version

			label1.Text					= Resources.IDS_COPYRIGHTTEXT;
			compvertxtbox.Text			= Resources.IDS_COMPVER;

			textBoxDescription.ScrollBars	= ScrollBars.Both;


			// Refills the component list each time the form loads.
			PopulateComponentAndVersionInfo ();

			okButton.Text				= Resources.IDS_OK;
			pictureBox1.SizeMode		= PictureBoxSizeMode.StretchImage;
		}

		#endregion Event Handlers

		#region Helpers
		// Using the registry entry identify if the configuration is being run on F5
		private bool IsRunningOnMotionF5()
		{
			bool IsF5 = false;
			// A missing key or a missing Model value leaves the result false. Only an exact,
			// case-sensitive match with MotionF5ModelData returns true, so "mc-f5" or the C5 model
			// string count as not F5.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(MotionF5DashboardKey);
			if (key != null)
			{
				string modelInfo = (string)key.GetValue(MotionModel);
				if (modelInfo != null)
				{
					modelInfo.ToString();
					if (string.Compare(modelInfo, MotionF5ModelData,false) == 0)
					{
						IsF5 = true;
					}
				}
				key.Close();
			}
			return IsF5;
		}
		// If running on F5 we want to show generic file names to motion
		// therefore strip out healthcare
		private string ProcessFileNameforMotionF5(string sFile)
		{
			// IgnoreCase lets the pattern match any casing, and every match is removed. For
			// example, "IntelHealthcareSDK.dll" becomes "IntelSDK.dll" and "HealthcareSDK_JNI.dll"
			// becomes "SDK_JNI.dll". Names without the word pass through unchanged.
			Regex re = new Regex("healthcare|Healthcare",RegexOptions.IgnoreCase);
			return re.Replace(sFile, string.Empty);
		}
		/// <summary>
		/// Writes one line for each installed component. The text box is cleared first, so a second
		/// call replaces the list instead of adding to it.
		/// </summary>
		private void PopulateComponentAndVersionInfo()
		{
			String result ;

			// Components are looked up in the folder held by ConfigEditor.strCurrentExePath.
			// FullName turns that into an absolute path before the file names are joined to it.
			DirectoryInfo componentDir= new DirectoryInfo(ConfigEditor.strCurrentExePath);
			string sComponentDir = componentDir.FullName;

			this.textBoxDescription.Text = string.Empty;

			// Identify if this is a running on F5
			bool IsRunningOnF5 = IsRunningOnMotionF5();

			// The F5 check runs once before the loop, so the registry is read a single time
			// however many files are listed.
			foreach (string component in componentList)
			{ 
			string componentPath = (sComponentDir+System.IO.Path.DirectorySeparatorChar+component);
 
       	// If file exists
				if (File.Exists(componentPath))
				{ 
				
         			// Only files that exist reach this point. Missing ones are skipped without a
         			// line, so the list shows the installed components in componentList order.
         			string displayName = component;
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(componentPath);

					if (IsRunningOnF5)
					{
						// Making these into general name so as not to depict it as our sdk
						displayName = ProcessFileNameforMotionF5(component); 
					}

					// The four product version parts come from the file's version resource. The F5
					// rename changes only the name shown, never the path that is read.
					result = string.Format( Resources.IDS_ABOUTBOX_FILEPRODUCTVERINFO, displayName, fvi.ProductMajorPart, fvi.ProductMinorPart, fvi.ProductBuildPart, fvi.ProductPrivatePart);
					textBoxDescription.AppendText(result);
					textBoxDescription.AppendText( Environment.NewLine);
				}
			}
		}
		#endregion

		/// <summary>
		/// File names checked in this order, which is also the order they are listed.
		/// </summary>
		private readonly string[] componentList = 
			{
				"IntelHealthcareToolTray.exe", 
				"IntelHealthcareService.exe", 
				"IntelHCStatusMonitor.exe", 
				"IntelHealthcareSDK.dll", 
				"ButtonHandler.dll", 
				"BarcodeDefaultHandler.dll", 
				"RfidDefaultHandler.dll",
				"CameraDefaultHandler.dll", 
				"IntelHealthcareUtil.dll",  
				"Intel.Healthcare.dll",
				"PIBarcodeLoopback.dll", 
				"PIBarcodeIntrmc.dll", 
				"PICameraDS9.dll", 
				"PIDeviceControlLoopback.dll", 
				"PIDeviceControlMtnC5.dll", 
				"PIRfidLoopback.dll", 
				"PIRfidTI7960.dll",
				"IntelHealthcare_com.dll",
				"HealthcareSDK_JNI.dll",
				"IntelDefaultExe.dll",
				"vdIMCA.dll"

			};

		#region Dispose

		/// <summary>
		/// The container is disposed only on an explicit dispose (disposing true), and the base
		/// Form always gets the call.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#endregion Dispose

		#region Windows Form Designer generated code

		private void InitializeComponent ()
		{
			this.textBoxDescription = new TextBox ();
			this.okButton = new Button ();
			this.label1 = new TextBox ();
			this.pictureBox1 = new PictureBox ();
			this.textBox1 = new TextBox ();
			this.labelProductName = new Label ();
			this.compvertxtbox = new TextBox ();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit ();
			// Layout is suspended while the controls are set up and resumed at the end, so layout
			// is calculated once after all the controls are added.
			this.SuspendLayout ();
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.Location = new Point (93, 112);
			this.textBoxDescription.Margin = new Padding (6, 3, 3, 3);
			this.textBoxDescription.Multiline = true;
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.ReadOnly = true;
			this.textBoxDescription.ScrollBars = ScrollBars.Both;
			this.textBoxDescription.Size = new Size (322, 145);
			this.textBoxDescription.TabIndex = 26;
			this.textBoxDescription.TabStop = false;
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// With DialogResult.Cancel, clicking the button closes a modal dialog and returns
			// Cancel, so the button needs no click handler.
			this.okButton.DialogResult = DialogResult.Cancel;
			this.okButton.Location = new Point (339, 275);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size (75, 23);
			this.okButton.TabIndex = 27;
			this.okButton.AutoSize = true;
			// 
			// label1
			// 
			this.label1.BackColor = SystemColors.Control;
			this.label1.BorderStyle = BorderStyle.None;
			this.label1.Location = new Point (92, 48);
			this.label1.Multiline = true;
			this.label1.Name = "label1";
			this.label1.ReadOnly = true;
			this.label1.Size = new Size (322, 33);
			this.label1.TabIndex = 28;
			this.label1.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new Point (13, 13);
			this.pictureBox1.Name = "pictureBox1";
			// The icon resource is converted to a bitmap for the 32x32 box. Load later sets
			// StretchImage so the image is scaled to that size.
			this.pictureBox1.Image = Resources.MCAIcon.ToBitmap ();
			this.pictureBox1.Size = new Size (32, 32);
			this.pictureBox1.TabIndex = 29;
			this.pictureBox1.TabStop = false;
			// 
			// textBox1
			// 
			this.textBox1.BackColor = SystemColors.Control;
			this.textBox1.BorderStyle = BorderStyle.None;
			this.textBox1.Location = new Point (92, 5);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new Size (322, 37);
			this.textBox1.TabIndex = 30;
			this.textBox1.TabStop = false;
			// 
			// labelProductName
			// 
			this.labelProductName.Location = new Point (90, 7);
			this.labelProductName.Margin = new Padding (0);
			this.labelProductName.MaximumSize = new Size (322, 17);
			this.labelProductName.Name = "labelProductName";
			this.labelProductName.Size = new Size (322, 17);
			this.labelProductName.TabIndex = 25;
			this.labelProductName.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// compvertxtbox
			// 
			this.compvertxtbox.BackColor = SystemColors.Control;
			this.compvertxtbox.BorderStyle = BorderStyle.None;
			this.compvertxtbox.Location = new Point (92, 87);
			this.compvertxtbox.Multiline = true;
			this.compvertxtbox.Name = "compvertxtbox";
			this.compvertxtbox.ReadOnly = true;
			this.compvertxtbox.Size = new Size (322, 21);
			this.compvertxtbox.TabIndex = 31;
			this.compvertxtbox.TabStop = false;
			// 
			// AboutMCA
			// 
			this.AutoScaleDimensions = new SizeF (6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size (435, 319);
			this.Controls.Add (this.compvertxtbox);
			this.Controls.Add (this.textBox1);
			this.Controls.Add (this.pictureBox1);
			this.Controls.Add (this.label1);
			this.Controls.Add (this.labelProductName);
			this.Controls.Add (this.textBoxDescription);
			this.Controls.Add (this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutMCA";
			this.Padding = new Padding (9);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			// Without this hookup, AboutMCA_Load never runs and every text field stays blank.
			this.Load += new System.EventHandler (this.AboutMCA_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit ();
			this.ResumeLayout (false);
			this.PerformLayout ();
		}

		#endregion Windows Form Designer generated code
	}
}
