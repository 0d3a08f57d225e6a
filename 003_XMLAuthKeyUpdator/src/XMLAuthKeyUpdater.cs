/*
 * Reads command-line switches for a hex key, a DLL path, an access type and a bitness, then passes
 * them to AuthKeyReplacer.ReplaceKey for each *.xml file in the current working directory.
 * Switches left out keep their defaults: key 0, which ReplaceKey treats as leaving keys unchanged,
 * type 2 and bitness 32.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;

namespace XMLAuthKeyUpdator
{
	public class XMLAuthKeyUpdater
	{
		private const string CommandLineParameter_Key = "/Key:";
		private const string CommandLineParameter_DLL = "/dll:";
		private const string CommandLineParameter_Type = "/Type:";
		private const string CommandLineParameter_Bitness = "/Bitness:";
		private const string CommandLineParameter_AllDLLs = "*.dll";

		private const string strColon = ":";
		private const string AllXMLs = "*.xml";
		
		public static int Main(string [] args)
		{
			// Variable initializations
			long lngKey = 0x00;
			string strdll = string.Empty;
			int intType = 0x02;
			int intBitness = 32;
			bool allDLLs = false;

			// Any parse or file error ends the whole run with exit code 1, leaving later files untouched.
			try
			{
				// Get all CommandLine Parameters
				if(args.Length > 0)
				{
					foreach(string argument in args)
					{
						// Switch prefixes match case-insensitively, and only this one is trimmed
						// first.
						if (argument.Trim().StartsWith(CommandLineParameter_Key, true, null))
						{
							// The text after the last colon is read as hex, so "/Key:1A2B" gives
							// 6699.
							lngKey = Int64.Parse(argument.Substring(argument.LastIndexOf(strColon) + 1), NumberStyles.HexNumber);
						}

						else if(argument.StartsWith(CommandLineParameter_DLL, true, null))
						{
							strdll = argument.Substring(argument.LastIndexOf(strColon) + 1);
						}

						else if(argument.StartsWith(CommandLineParameter_Type, true, null))
						{
							intType = int.Parse(argument.Substring(argument.LastIndexOf(strColon) + 1));
						}
					
						else if(argument.StartsWith(CommandLineParameter_Bitness, true, null))
						{
							intBitness = int.Parse(argument.Substring(argument.LastIndexOf(strColon) + 1));
						}

						else if(argument == CommandLineParameter_AllDLLs)
						{
							allDLLs = true;
						}
					}
				}

				ArrayList fileList = new ArrayList();
				AuthKeyReplacer replacer = new AuthKeyReplacer();
				DirectoryInfo currentDir = new DirectoryInfo(Directory.GetCurrentDirectory());
				
				foreach(FileInfo fi in currentDir.GetFiles(AllXMLs))
				{
					fileList.Add(fi.FullName);
				}

				// ReplaceKey saves a file only when one of its plugins qualifies.
				foreach(string filename in fileList)
				{
					replacer.ReplaceKey(filename, lngKey, strdll, intType, intBitness, allDLLs);
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
			return 0;
		}
	}
}
