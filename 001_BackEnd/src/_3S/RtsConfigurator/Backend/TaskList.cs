using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	/// <summary>
	/// Description: Erstellen einer Tasklist
	/// </summary>
	public class TaskList : IBackend
	{
		private string _stName = "TaskList";
		private string _stDescription = "Creates a list of all used tasks.";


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
			ComponentCollection components	= frontend.Components;
			ArrayList arrSort = new ArrayList();

			// Make sure that the extension is correct
			try
			{
				if (false == stFile.Equals(string.Empty))
				{    
					// The ".tsk" extension is always appended. An empty name is only reported on
					// the console.
					stFile += ".tsk";
				}
				else
				{
					Console.WriteLine("Error while writing file: \r\nThe filename is empty");
				}
			}
			catch (Exception excep)
			{
				Console.WriteLine("An incorrect string is used.");
				Console.WriteLine(excep.ToString());
			}

			//Create a stream for writing file 
			StreamWriter writer = null;
			try 
			{
				writer = new StreamWriter(stFile, false, Encoding.GetEncoding("ISO-8859-1"));
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}

			// Start Writing
			try
			{
				// Header lines
				writer.Write("TASK LIST:\r\n");

				// Components loop--------------------( START
				foreach (ComponentName componentName in components.GetComponentNames())
				{
					// Only active components are listed.
					if (false == components.Active(componentName))
					{
						continue;
					}

					ComponentParameters cmpParams = components.Get(componentName);

					// Files---------------------------------( START
					try
					{
						// Every exception in this block is swallowed. If a component fails, its
						// remaining tasks are skipped, but the loop carries on with the next
						// component.
						foreach (ComponentTask cmpTask in cmpParams.Tasks)
						{
							// Example line: "Component = CmpFoo, Task = Main, Priority = 5,
							// Comment = cyclic".
							string st = "Component = " + cmpParams.CompName.Name + ", ";
							// A task type outside these three values leaves no label, giving
							// "Component = X,  = Name, ...".
							if (cmpTask.Type == TaskNameType.TypeTask) st += "Task";
							else if (cmpTask.Type == TaskNameType.TypePrefix) st += "TaskPrefix";
							else if (cmpTask.Type == TaskNameType.TypePlaceholder) st += "TaskPlaceholder";
							st += " = " + cmpTask.Name + ", Priority = " + cmpTask.Priority;
							// The comment field is left out only when it is null. An empty comment
							// still writes ", Comment = ".
							if (cmpTask.Comment != null) st += ", Comment = " + cmpTask.Comment;
							st += "\r\n";
							writer.Write(st);
						}
					}
					catch {}// Sollte nie mehr vorkommen
					// Files---------------------------------) END
				}
				// Components loop--------------------) END

				// LineBreaks
				writer.WriteLine("");

				// Close the stream to file
				writer.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}
		}
		#endregion
	}
}
