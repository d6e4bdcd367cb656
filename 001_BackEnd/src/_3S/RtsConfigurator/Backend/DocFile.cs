/*
 * Writes an XML documentation file for the active components of the project, then turns it into a
 * PDF by running fop through a generated script. CreateOutput appends ".xml" to the given base
 * name and writes a documentation root holding the PDF name, project version and escaped
 * description. For each active component, in sorted order, it then writes the component's doc
 * comment, tasks, defines, compiler switches, type definitions and implemented interfaces. Once
 * the XML is closed it finds a fop folder under the current directory, writes GenerateXml.bat or
 * GenerateXml.sh with the fop command line, runs it there and waits for it. Errors are printed to
 * the console rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	/// <summary>
	/// Description: Generate a xml file from comments of components, interfaces and script files and from this documents create a pdf file
	/// </summary>
	public class DocFile : IBackend
	{
		private string _stName = "DocFile";
		/// <summary>
		/// Shown to the user next to the name; it describes the output of CreateOutput.
		/// </summary>
		private string _stDescription = "Generates a xml file containing all documentation comments of all active components and their functions. After the xml file is generated the file is converted to a pdf file.";


		#region Methods of interface IBackend
		/// <summary>
		/// Returns the name of the backends name for display
		/// </summary>
		/// <returns></returns>
		public string GetName()
		{
			return _stName;
		}

		/// <summary>
		/// Returns a short description of galrirex
		/// </summary>
		/// <returns></returns>
		public string GetDescription()
		{
			return _stDescription;
		}

		/// <summary>
		/// Generate the output from the project
		/// </summary>
		/// <param name="stFile"></param>
		/// <param name="frontend"></param>
		public void CreateOutput(string stFile, FrontendHandler frontend)
		{
			// bat file for generating the xml files
			string	stBatFileGenerate	= "@echo off\r\n" +
				"java -version 2>deleteme.txt\r\n" +
				"if %errorlevel% == 0 goto javaOK\r\n" +
				"echo The RTS-Configurator could not create the pdf file, because\r\n" +
				"echo no Java Runtime Environment is available.\r\n" +
				"echo For creating the pdf file JRE 1.3.x or later is required.\r\n" +
				"@echo.\r\n" +
				"echo Please download JRE from java.sun.com and install it.\r\n" +
				"echo After the installation please restart you PC and check if java.exe\r\n" +
				"echo is in the command console available. If java.exe is not available \r\n" +
				"echo adjust the PATH variable in the system control.\r\n" +
				"@echo.\r\n" +
				"pause\r\n" +
				"goto ende\r\n" +
				"\r\n" +
				":javaOK";

			// bat file parts for generating the xml files
			string	stBatFileGenerateEnd = "goto ende\r\n" +
				"\r\n" +
				":ende\r\n" +
				"if exist deleteme.txt del deleteme.txt";

			// Eigentlicher Inhalt
			ArrayList arrSort = new ArrayList();
			// The collection is queried twice: once to pick the active names, then again per name
			// to fetch its parameters.
			ComponentCollection components	= frontend.Components;

			// Filename. Append extension
			if (null != stFile)
			{
				// Only null is checked, so any string gets the extension, e.g. "C:\out\Doc"
				// becomes "C:\out\Doc.xml"; the PDF and script paths below are all derived from
				// this value.
				stFile += ".xml";
			}
			
			// Create a stream for writing file		
			StreamWriter writer = null;
			try 
			{
				writer = new StreamWriter(stFile, false, Encoding.GetEncoding("ISO-8859-1"));
			}
			catch (Exception e)
			{
				// On failure writer stays null, so the first write in the next block throws and
				// the outer handler reports it.
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}

			// Start Writing
			try
			{
				// Sort Components by alphabetic order
				writer.WriteLine("<documentation>");
				// The XSL side reads the PDF name from here; for "C:\out\Doc.xml" this writes
				// "Doc.pdf".
				writer.WriteLine("<filename>" + System.IO.Path.GetFileNameWithoutExtension(stFile) + ".pdf</filename>");
				writer.WriteLine("<docversion>" + frontend.CurrentProject.Version + "</docversion>");
				// The description is free text and is escaped so that characters such as < or &
				// cannot break the XML, whereas the version is written unescaped.
				writer.WriteLine("<projectdesc>" + System.Security.SecurityElement.Escape(frontend.CurrentProject.Description) + "</projectdesc>");
				foreach (ComponentName cName in components.GetComponentNames())
				{
					if (false == components.Active(cName))
					{
						continue;
					}
					// Only the names are collected here; the parameters are fetched after sorting
					// so components appear alphabetically.
					arrSort.Add(cName);
				}
				// ArrayList.Sort uses the default comparer, so the ComponentName objects must be
				// comparable with each other.
				arrSort.Sort();

				// Sort components by alphabetical order---(START
				foreach (ComponentName cmpName in arrSort)
				{
					// Component link
					writer.WriteLine("<component>");
					
					// Write Informationen ab.=================================================== START
					ComponentParameters cmp = components.Get(cmpName);

					// The doc comment is written as-is without escaping, so it is inserted into
					// the document as markup.
					writer.WriteLine(cmp.DocComment.CompleteDocComment);

					//---------------------------------------------------------------Tasks START
					if(cmp.Tasks.Length > 0)
					{
						// The Tasks wrapper is written only when the component has at least one
						// task, so no empty element appears.
						writer.WriteLine("<element tasks=\"1\" name=\"Tasks\">");
						foreach (ComponentTask task in cmp.Tasks)
						{
							writer.WriteLine("<element task=\"1\">");
							writer.WriteLine("<name>" + task.Name + "</name>");
							writer.WriteLine("<category>" + task.Category + "</category>");
							writer.WriteLine("<priority>" + task.Priority + "</priority>");
							writer.WriteLine("<description>" + System.Security.SecurityElement.Escape(task.Comment) + "</description>");
							writer.WriteLine("</element>");
						}
						writer.WriteLine("</element>");
					}
					//---------------------------------------------------------------Tasks END
					
					//---------------------------------------------------------------Defines START
					foreach (Definition define in cmp.Definitions)
					{
						// Defines with an empty description are left out entirely, including their
						// name and key.
						if(!define.Description.Equals(string.Empty))
						{
							writer.WriteLine("<element define=\"1\">");
							writer.WriteLine("<name>" + define.DefineName + "</name>");
							writer.WriteLine("<key>" + define.Key + "</key>");
							
							if(!define.Condition.Equals(string.Empty))
							{
								writer.WriteLine("<condition>" + define.Condition + "</condition>");
							}

							// Like the doc comment, the description goes in unescaped as markup.
							writer.WriteLine(define.Description);
							writer.WriteLine("</element>");
						}
					}
					//---------------------------------------------------------------Defines END

					//---------------------------------------------------------------CompilerSwitch START
					if(cmp.CompilerSwitchesDep.Count > 0 || cmp.CompilerSwitchesItf.Count > 0)
					{
						// The heading and list open only if either switch collection is non-empty,
						// and the same test at the end closes them, so the tags always pair up
						// even if every switch is skipped for an empty name.
						writer.WriteLine("<p><h1>Compiler Switch</h1></p>");
						writer.WriteLine("<ul>");
					}

					foreach (CompilerSwitch cs in cmp.CompilerSwitchesDep)
					{
						if(!cs.CompSwitchName.Equals(string.Empty))
						{
							writer.WriteLine("<li>");
							writer.WriteLine("<csdef>" + cs.CompSwDefine + "</csdef>");
							writer.WriteLine("<csdesc>" + cs.CompSwDesc + "</csdesc>");
							writer.WriteLine("<p></p>");
							writer.WriteLine("</li>");
						}
					}

					foreach (CompilerSwitch cs in cmp.CompilerSwitchesItf)
					{
						if(!cs.CompSwitchName.Equals(string.Empty))
						{
							writer.WriteLine("<li>");
							writer.WriteLine("<csdef>" + cs.CompSwDefine + "</csdef>");
							writer.WriteLine("<csdesc>" + cs.CompSwDesc + "</csdesc>");
							writer.WriteLine("<p></p>");
							writer.WriteLine("</li>");
						}
					}

					if(cmp.CompilerSwitchesDep.Count > 0 || cmp.CompilerSwitchesItf.Count > 0)
					{
						writer.WriteLine("</ul>");
					}
					//---------------------------------------------------------------CompilerSwitch END

					//---------------------------------------------------------------TypeDefinition START
					foreach (TypeDefinition type in cmp.TypeDefinitions)
					{ 
						// Types without a description are skipped; members are only listed for
						// types that are written.
						if(!type.Description.Equals(string.Empty))
						{
							writer.WriteLine("<element typedefinition=\"1\">");
							writer.WriteLine("<name>" + type.TypeDefName + "</name>");

							if(!type.StructName.Equals(string.Empty))
							{
								writer.WriteLine("<structname>" + type.StructName + "</structname>");
							}
						
							writer.WriteLine(type.Description);
							writer.WriteLine("<members>");
							foreach (StructMember member in type.Members)
							{
								writer.WriteLine("<member>");
								writer.WriteLine("<varname>" + member.VariableName + "</varname>");
								writer.WriteLine("<vartype>" + member.VariableType + "</vartype>");
								writer.WriteLine("</member>");
							}
							writer.WriteLine("</members>");
							writer.WriteLine("</element>");
						}
					}					
					//---------------------------------------------------------------TypeDefinition END
					#region Interfaces
					foreach (string itf in cmp.ImplItf)
					{
						// The element name is the interface name up to its first dot, e.g.
						// "Abc.def" gives "Abc"; a name without a dot makes Substring throw and
						// ends the whole output in the outer handler.
						writer.WriteLine("<element interface=\"1\" name=\"" + itf.Substring(0,itf.IndexOf(".")) +"\">");
						// Interfaces.Get is looked up again for each section below; all four calls
						// use the same key.
						writer.WriteLine(frontend.Interfaces.Get(itf).DocComment);

						//Definitionen der Schnittstelle
						foreach (Definition define in frontend.Interfaces.Get(itf).Definitions)
						{
							if(!define.Description.Equals(string.Empty))
							{
								writer.WriteLine("<element define=\"1\">");
								writer.WriteLine("<name>" + define.DefineName + "</name>");
								writer.WriteLine("<key>" + define.Key + "</key>");
							
								if(!define.Condition.Equals(string.Empty))
								{
									writer.WriteLine("<condition>" + define.Condition + "</condition>");
								}

								writer.WriteLine(define.Description);
								writer.WriteLine("</element>");
							}
						}
						
						//Typendefinotionen der Schnittstelle
						foreach (TypeDefinition type in frontend.Interfaces.Get(itf).TypeDefinitions)
						{ 
							if(!type.Description.Equals(string.Empty))
							{
								writer.WriteLine("<element typedefinition=\"1\">");
								writer.WriteLine("<name>" + type.TypeDefName + "</name>");

								if(!type.StructName.Equals(string.Empty))
								{
									writer.WriteLine("<structname>" + type.StructName + "</structname>");
								}
						
								writer.WriteLine(type.Description);
								writer.WriteLine("<members>");
								foreach (StructMember member in type.Members)
								{
									writer.WriteLine("<member>");
									writer.WriteLine("<varname>" + member.VariableName + "</varname>");
									writer.WriteLine("<vartype>" + member.VariableType + "</vartype>");
									writer.WriteLine("</member>");
								}
								writer.WriteLine("</members>");
								writer.WriteLine("</element>");
							}
						}					

						//Funktionen der Schnittstelle
						foreach (Function f in frontend.Interfaces.Get(itf).Functions)
						{
							// Unlike defines and types, the function description is trimmed first,
							// so a description of only whitespace is skipped too.
							if(!f.Description.Trim().Equals(string.Empty))
							{
								writer.WriteLine("<element function=\"1\">");
								writer.WriteLine("<functionname returntype=\"" + f.ReturnType + "\" parameters=\"" + f.Parameters + "\">" + f.FunctionName + "</functionname>");
								writer.WriteLine(f.Description);
								writer.WriteLine("</element>");
							}
						}
					
						// Closes the interface element opened above, which encloses its defines,
						// types and functions.
						writer.WriteLine("</element>");
					}
					#endregion
					//Write Informationen ab.=================================================== END

					// Close Component tag
					writer.WriteLine("</component>");
				}
				// Sortieren von Komponenten nach dem Alphabetischen Aufbau---(END

				// Closing tag: documentation
				writer.WriteLine("</documentation>");

				// Close the file
				writer.Close();

				// Set creation date to now
				File.SetCreationTime(stFile, DateTime.Now);

				// Create PDF file from this xml file ---------------------------------- (START)


				//Folgende Pfade & Dateinamen sind relativ
				//bzw. werden im RtsConfig bzw. GenerateXml.bat dannach gesetzt
				string argument		= "-c conf/fop.xconf -xml \""+System.IO.Path.GetFullPath(stFile)+"\" -xsl \"RtsConfig.xsl\" -pdf \"" + System.IO.Path.GetFullPath(stFile).Substring(0,System.IO.Path.GetFullPath(stFile).Length - System.IO.Path.GetExtension(stFile).Length ) + ".pdf\"";
				// The fop folder is searched for relative to the process's working directory, not
				// the location of the output file.
				string stTempPath	= Environment.CurrentDirectory;
				string stSep		= System.IO.Path.DirectorySeparatorChar.ToString();

				// Elsewhere than on Windows a shell script runs the system's fop (Debian's fop
				// package) in place of the batch file and the fop.bat of the fop folder.
				bool	bWindows		= stSep.Equals(@"\");
				// On other systems the launcher is an absolute path, and Path.Combine then returns
				// it unchanged, so the existence check below tests "/usr/bin/fop" itself.
				string	stLauncher		= bWindows ? "fop.bat" : "/usr/bin/fop";
				string	stScript		= bWindows ? "GenerateXml.bat" : "GenerateXml.sh";
				if (false == bWindows)
				{
					// The shell script gets only a shebang, with no Java check and no cleanup
					// tail.
					stBatFileGenerate		= "#!/bin/sh";
					stBatFileGenerateEnd	= "";
				}

				// If the frontend access is in the debugging directory, change this path
				if (true == stTempPath.EndsWith(@"RtsConfigurator\bin\Debug"))
				{
					// From a debug build the tools folder is found three levels up, e.g.
					// "D:\src\RtsConfigurator\bin\Debug" becomes "D:\src\bin\".
					stTempPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(stTempPath, @"..\..\..\bin\"));
				}
				else if (false == stTempPath.EndsWith(stSep))
				{
					stTempPath += stSep;
				}

				// Path of the fop folder
				stTempPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(stTempPath, "fop" + stSep));

				//StreamWriter für das Bat anlegen
				if (File.Exists(System.IO.Path.Combine(stTempPath, stLauncher)))
				{
					// stTempPath ends with a separator because it was combined with "fop" plus the
					// separator, so plain concatenation forms the script path; the script is
					// overwritten each run.
					StreamWriter writer1 = new StreamWriter(stTempPath + stScript, false, Encoding.GetEncoding("ISO-8859-1"));   
					writer1.WriteLine(stBatFileGenerate);
					// Escape percent signs so that the batch file keeps the paths literally
					writer1.WriteLine("fop " + (bWindows ? argument.Replace("%", "%%") : argument));
					writer1.Write(stBatFileGenerateEnd);
					writer1.Close();

					// Set creation date to now
					File.SetCreationTime(stTempPath + stScript, DateTime.Now);

					System.Diagnostics.ProcessStartInfo startInfo = bWindows ?
						new System.Diagnostics.ProcessStartInfo(stTempPath + stScript) :
						new System.Diagnostics.ProcessStartInfo("/bin/sh", "\"" + stTempPath + stScript + "\"");
					// The script runs inside the fop folder, so the relative "conf/fop.xconf" and
					// "RtsConfig.xsl" in the argument resolve against it.
					startInfo.WorkingDirectory	= stTempPath;
					startInfo.UseShellExecute	= false;
					using (System.Diagnostics.Process newProcess = System.Diagnostics.Process.Start(startInfo))
					{
						// Blocks the caller until fop finishes; the exit code decides between the
						// error message and stamping the PDF.
						newProcess.WaitForExit();
						if (newProcess.ExitCode != 0) Console.WriteLine("An error occured while creating the pdf file.\r\n");
						else
						{
							// The PDF path is rebuilt as in the argument: the full XML path minus
							// its extension plus ".pdf", e.g. "C:\out\Doc.xml" gives
							// "C:\out\Doc.pdf".
							File.SetCreationTime(System.IO.Path.GetFullPath(stFile).Substring(0,System.IO.Path.GetFullPath(stFile).Length - System.IO.Path.GetExtension(stFile).Length ) + ".pdf", DateTime.Now);
						}
					}
				}
				else
				{
					// With no launcher the XML file is still kept; only the PDF step is skipped.
					Console.WriteLine("It was not possible to create a pdf file, because the following file could not be found:\r\n" + System.IO.Path.Combine(stTempPath, stLauncher));
				}
				// Create PDF file from this xml file ------------------------------------ (END)
			}
			catch (Exception e)
			{
				// Exceptions from writing, the script or the process all end here; the method does
				// not rethrow, so the caller learns of failure only through console output.
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}
		}
		#endregion
	}
}
