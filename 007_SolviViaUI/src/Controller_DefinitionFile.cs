using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;

namespace SolviVia.UI
{
	/// <summary>
	/// Container class that holds all the named maps
	/// </summary>
	public class Controller_DefinitionFile
	{
		public ControllerDefinitionDictionary controllerConfig;

		/// <summary>
		/// The default directory where controller configs are located
		/// </summary>
		public static String StandardDirectory
		{
		    get
			{
			    String sPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				// The result always ends in a backslash, so a file name can be appended directly.
				// The folder is created on first read.
				sPath = sPath + "\\SolviVia\\Controller\\";
		        if (!Directory.Exists(sPath))
					Directory.CreateDirectory(sPath);
			    return sPath;
			}
		}

		/// <summary>
		/// Saves the controller config to a file with the specified name
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="actions"></param>
		public void SaveFile(string filename, ControllerDefinitionDictionary actions)
		{
			// StreamWriter overwrites any existing file of this name. The file is closed even when
			// Serialize throws.
			StreamWriter s = new StreamWriter(filename);
			try
			{
				// Controller_SerializableTypes.List is passed as extra known types. Load must build
				// its serializer with the same list, or saved files will not read back.
				XmlSerializer xs = new XmlSerializer(typeof(ControllerDefinitionDictionary), Controller_SerializableTypes.List);

				xs.Serialize(s, actions);
			}
			finally
			{
				s.Close();
			}
		}

		/// <summary>
		/// Loads the controller config file specified and returns true on success.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public bool Load(String filename)
		{
			bool ret = true;
		
			StreamReader s = null;
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(ControllerDefinitionDictionary), Controller_SerializableTypes.List);			
				s = new StreamReader(filename);
				controllerConfig = (ControllerDefinitionDictionary)xs.Deserialize(s);
				s.Close();
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error Loading controller config" + filename + " " + ex.Message);
				ret = false;
			}
			// This closes the reader when Deserialize threw. On success it is a second Close,
			// which StreamReader allows.
			if (s != null)
				s.Close();

		    return ret;
		}

		public Controller_DefinitionFile()
		{            
		}
	}
}
