/*
 * Exports a mission as game data files for each selected platform. It checks the mission name and
 * preview requirements, then prepares each variant's template data: it copies components inherited
 * from parent templates, merges per-component overrides and resolves component URLs. For each
 * platform it then clears old output and writes instance XML, a binary templates package, Lua
 * scripts, and mission, UI and multiplayer data, plus an optional image. Problems collect in the
 * MissionExportData problem list rather than being thrown, and Export returns false when any has
 * its blocker flag set. Two further entry points run external tools: one packs UI data, the other
 * copies an exported mission to an Xbox 360 dev kit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DataItems;
using Lua;
using UniqueNameGeneration;
using XmlCompiler;

namespace MissionEditor
{
	/// <summary>
	/// Stateless static entry points; all per-export state travels in the MissionExportData and
	/// VariantExportData objects passed between the methods.
	/// </summary>
	public class ExporterV2
	{
		/// <summary>
		/// Sorts a template's components by their database export order so the component list is
		/// written in a stable order.
		/// </summary>
		private class ComponentsOrderComparer : IComparer<EntityTemplateComponentExportData>
		{
			private Mission m_mission;

			public ComponentsOrderComparer(Mission mission)
			{
				m_mission = mission;
			}

			/// <summary>
			/// Lower export order comes first; for example orders 2 and 5 give -3, so the first
			/// component sorts earlier. On equal orders the component ids decide, so two exports of
			/// the same data give the same order.
			/// </summary>
			public virtual int Compare( EntityTemplateComponentExportData etced1,  EntityTemplateComponentExportData etced2)
			{
				int order1;
				int order2;

				order1 = m_mission.DatabaseManager.GetComponentExportOrder(etced1.ced.componentName);
				order2 = m_mission.DatabaseManager.GetComponentExportOrder(etced2.ced.componentName);
				if (order1 == order2)
				{
					// if orders are same (0 or some specific order number)
					// then compare ids to be sure that there are not random order between quals
					return String.Compare(etced1.id, etced2.id);
				}
				else
				{
					return order1 - order2;
				}
			}
		};

		/// <summary>
		/// Returns true only if no collected problem is a blocker; throws for a missing deploy
		/// folder, an invalid name or group, or an unknown platform. Progress rises 0.5 after
		/// building export data, 0.2 after preprocessing and 0.3 spread over the platforms,
		/// reaching 1.0; with two platforms each adds 0.15.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Export(Mission mission, string gameDeployDirectoryName, string missionName, string missionGroup, ExportPlatform platforms,
			[MarshalAs(UnmanagedType.U1)] bool binary, [MarshalAs(UnmanagedType.U1)] bool precompileAllLuaScripts, [MarshalAs(UnmanagedType.U1)] bool precompileWaypointsScript, [MarshalAs(UnmanagedType.U1)] bool previewMission,
			ProgressReport progressReportDelegate, List<MissionExportProblem> problems)
		{
			// Reported by exception rather than as a problem, because no output path can be built
			// without it.
			if (string.IsNullOrEmpty(gameDeployDirectoryName))
				throw new Exception("Cannot export mission because game installation folder is not specified.");

			// Computed once before the platform loop and read only by the per-platform bandwidth
			// check.
			MetricsAspectManager.Metrics metics = mission.MarkerManager.MetricsAspectManager.CalculateMetrics();

			List<ExportPlatform> platformsList = new List<ExportPlatform>();
			// Flag test: a platform is included when all of its bits are set in the requested
			// mask.
			foreach (ExportPlatform platform in Enum.GetValues(typeof(ExportPlatform)))
			{
				if ((platform & platforms) == platform)
				{
					platformsList.Add(platform);
				}
			}

			// export mission
			MissionExportData med;
			// Working variables declared once and reassigned for each platform and variant.
			string missionDirectoryName;
			string missionDirectoryName1;
			string missionDirectoryName2;
			bool hadBlockingProblems;
			float progressReportValue = 0f;
			DirectoryInfo missionDirectoryInfo;
			FileInfo[] files;
			FileInfo[] scriptFiles;
			FileInfo[] scriptFilesCompiled;
			DirectoryInfo scriptDirectoryInfo;
			string scriptDirectory;
			string imageFilename;

			// Gathers the mission's variants and holds the problem list that every later step
			// appends to.
			med = new MissionExportData(mission);

			if (progressReportDelegate != null)
			{
				progressReportValue += 0.5f;
				progressReportDelegate((float)progressReportValue);
			}

			// The name is still used for folders after this problem is added, so export goes ahead
			// and only the return value reflects it.
			if (missionName.Length > 15)
			{
				med.problems.Add(new MissionExportProblem("Mission filename exceeds ShortName limit (15 characters). Please rename mission file.", null, true));
			}
			// The name becomes a single folder segment under the mission group, so path and
			// extension separators are rejected; failure throws in the else branch.
			if (missionName.Length > 0 && missionName.Contains(".") == false && missionName.Contains("\\") == false && missionName.Contains(":") == false && missionName.Contains("/") == false)
			{
				if (string.IsNullOrEmpty(missionGroup))
					throw new Exception("Mission group is not specified.");

				#region check for brain-controlled character in the Startup
				// Preview only: at least one Player-controlled character must be in the "Startup"
				// entity set, ignoring markers whose hierarchy properties have TooOnly set.
				if (previewMission)
				{
					bool brainControlledCharacterFound = false;
					EntitySetProperties esProperties;

					// If the marker or its entity set properties are missing, no character is
					// found and the problem below is added.
					Marker startupMarker = mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName("Startup");
					if (startupMarker != null)
					{
						esProperties = startupMarker.GetProperties<EntitySetProperties>();
						if (esProperties != null)
						{
							foreach (Marker entityMarker in mission.MarkerManager.EntitySetsAspectManager.GetAllMarkersInEntitySet(esProperties))
							{
								HierarchyProperties hProperties = entityMarker.GetProperties<HierarchyProperties>();
								if (hProperties != null && hProperties.TooOnly)
									continue;

								CharacterProperties chProperties = entityMarker.GetProperties<CharacterProperties>();
								if (chProperties != null && chProperties.ControlMode == CharacterControlMode.Player)
								{
									brainControlledCharacterFound = true;
									break;
								}
							}
						}
					}

					if (!brainControlledCharacterFound)
						med.problems.Add(new MissionExportProblem("Cannot preview mission because there is no character controlled by player.", null, true));
				}
				#endregion

				#region find all the information we'll need to export
				// Runs once per variant, before any platform, because it appends inherited
				// components and "file" parameters; running it again would add them twice.
				foreach (VariantExportData ved in med.veds)
				{
					PreprocessVariantExportData(ved);
				}
				if (progressReportDelegate != null)
				{
					progressReportValue += 0.2f;
					progressReportDelegate((float)progressReportValue);
				}
				#endregion

				#region export information for every platform
				foreach (ExportPlatform platform in platformsList)
				{
					// Check bandwidth estims for the platform
					if (mission.MissionProperties.MultiplayerModes != MultiplayerModes.NotRequired)
					{
						float requiredBandwidth;
						if (platform == ExportPlatform.Win)
						{
							requiredBandwidth = metics.pcRequiredBandwidth;
						}
						else
						{
							requiredBandwidth = metics.consolesRequiredBandwidth;
						}
						if (requiredBandwidth > mission.MissionProperties.MultiplayerMaxServerBandwidth)
						{
							med.problems.Add(new MissionExportProblem(string.Format("Required server bandwith estimate ({0}kbps) is larger that available bandwidth ({1}kbps).",
								requiredBandwidth, mission.MissionProperties.MultiplayerMaxServerBandwidth), null, false));
						}
					}

					// Each platform writes into its own data_* folder under the deploy directory.
					string gameDeployDirectoryWin = Path.Combine(gameDeployDirectoryName, "data_win");
					string gameDeployDirectoryX360 = Path.Combine(gameDeployDirectoryName, "data_x360");
					string gameDeployDirectoryPS3 = Path.Combine(gameDeployDirectoryName, "data_ps3");
					// Big-endian for both consoles; this value drives binary XML, the templates
					// packer byte order and the Lua byte-swap flag.
					Endianness endianness;
					string directoryName;
					if (platform == ExportPlatform.Win)
					{
						directoryName = gameDeployDirectoryWin;
						endianness = Endianness.Little;
					}
					else if (platform == ExportPlatform.Xbox360)
					{
						directoryName = gameDeployDirectoryX360;
						endianness = Endianness.Big;
					}
					else if (platform == ExportPlatform.PS3)
					{
						directoryName = gameDeployDirectoryPS3;
						endianness = Endianness.Big;
					}
					else
					{
						throw new Exception("Unknown export platform.");
					}
					
					// Example: deploy "D:\game", group "sp", name "m01" on Win gives
					// D:\game\data_win\missions\sp\m01.
					missionDirectoryName1 = Path.Combine(directoryName, "missions");
					missionDirectoryName2 = Path.Combine(missionGroup, missionName);
					missionDirectoryName = Path.Combine(missionDirectoryName1, missionDirectoryName2);
					// Only top-level *.xml files are removed here; other files in the folder, such
					// as templates.dat or the image, are overwritten later.
					missionDirectoryInfo = Directory.CreateDirectory(missionDirectoryName);
					files = missionDirectoryInfo.GetFiles("*.xml");
					for (int i = 0; i < files.Length; ++i)
					{
						files[i].Delete();
					}

					// All variants share one scripts folder under the mission directory, so it is
					// emptied only on the first variant of each platform; clearing it again would
					// delete the scripts of earlier variants.
					bool scriptsCleared = false;
					// Delete all xml files from variant folders.
					foreach (VariantExportData ved in med.veds)
					{
						string variantMissionDirectoryName;

						// Default writes straight into the mission folder and Alt1/Alt2 into
						// subfolders; any other variant value is skipped and exports nothing.
						switch (ved.variant)
						{
							case MissionVariant.Default:
							{
								variantMissionDirectoryName = missionDirectoryName;
								break;
							}
							case MissionVariant.Alt1:
							{
								variantMissionDirectoryName = Path.Combine(missionDirectoryName, "alt1");
								break;
							}
							case MissionVariant.Alt2:
							{
								variantMissionDirectoryName = Path.Combine(missionDirectoryName, "alt2");
								break;
							}
							default:
							{
								continue;
							}
						}
						FileInfo[] files3;
						DirectoryInfo missionDirectoryInfo2;
						missionDirectoryInfo2 = Directory.CreateDirectory(variantMissionDirectoryName);
						files3 = missionDirectoryInfo2.GetFiles("*.xml");
						for (int i = 0; i < files3.Length; ++i)
						{
							files3[i].Delete();
						}
						// Always under the mission folder, not the variant folder, which is why
						// clearing is shared across variants.
						scriptDirectory = Path.Combine(missionDirectoryName, "scripts");
						scriptDirectoryInfo = Directory.CreateDirectory(scriptDirectory);
						if (!scriptsCleared)
						{
							scriptsCleared = true;
							scriptFiles = scriptDirectoryInfo.GetFiles("*.lua");
							for (int i = 0; i < scriptFiles.Length; ++i)
							{
								scriptFiles[i].Delete();
							}
							scriptFilesCompiled = scriptDirectoryInfo.GetFiles("*.lub");
							for (int i = 0; i < scriptFilesCompiled.Length;  ++i)
							{
								scriptFilesCompiled[i].Delete();
							}
						}

						// These read the component lists and parameter sets rewritten by
						// PreprocessVariantExportData.
						ExportInstances(variantMissionDirectoryName, ved, binary, endianness);
						ExportTemplates(gameDeployDirectoryName, variantMissionDirectoryName, ved, binary, endianness);
						// Compiled Lua is byte-swapped for the big-endian platforms.
						ExportScripts(scriptDirectory, ved, precompileAllLuaScripts, precompileWaypointsScript, endianness == Endianness.Big);
					}

					// Mission-level files are written once per platform after all variants, into
					// the top mission folder.
					ExportMission(missionDirectoryName, med, binary, endianness);
					ExporterUIData.ExportUIData(missionDirectoryName, med, false, endianness);
					ExporterMultiplayerData.ExportMultiplayerData(missionDirectoryName, med, binary, endianness);

					if (mission.MissionProperties.MissionImage != null)
					{
						imageFilename = Path.Combine(missionDirectoryName, "mission_image.dat");
						// The image is converted to a 512 by 512 texture for the current platform.
						ExportImage(imageFilename, mission.MissionProperties.MissionImage, 512, 512, platform, med);
					} 
					if (progressReportDelegate != null)
					{
						// Each platform adds an equal share of the last 0.3.
						progressReportValue += 0.3f/((float)platformsList.Count);
						progressReportDelegate((float)progressReportValue);
					}
				}
				#endregion
			}
			else
			{
				throw new Exception("Mission name is invalid.");
			}

			// Blockers are evaluated only after all files have been written, so output exists on
			// disk even when this returns false.
			hadBlockingProblems = false;
			foreach (MissionExportProblem problem in med.problems)
			{
				if (problem.blocker)
					hadBlockingProblems = true;
			}
			// The caller's list is optional; when null the problems are only used for the return
			// value.
			if (problems != null)
				problems.AddRange(med.problems);

			return (!hadBlockingProblems);
		}

		/// <summary>
		/// Runs the packer script with the Python interpreter from the tools folder beside the
		/// deploy directory. A timeout of 120 seconds throws, while a nonzero exit code only adds a
		/// problem. Both the delegate and the problem list are used without null checks, so callers
		/// must pass them.
		/// </summary>
		public static void GenerateUIPacked(string gameDeployDirectoryName, ProgressReport progressReportDelegate, List<MissionExportProblem> problems)
		{
			ExternalProgramInvoker programUIPacker = null;

			if (string.IsNullOrEmpty(gameDeployDirectoryName))
				throw new Exception("Cannot generate UI packed file because game installation folder is not specified.");

			using (programUIPacker = new ExternalProgramInvoker())
			{
				// Script path and working directory are relative to the parent of the deploy
				// directory.
				programUIPacker.Invoke(gameDeployDirectoryName + "\\..\\tools\\python\\2.5\\python.exe", "tools\\builder\\scripts\\packer.py", gameDeployDirectoryName + "\\..");
				if (programUIPacker.WaitForExit(120000) == false)
				{
					throw new Exception("Timeout waiting for UI packer process to exit.");
				}
				else
				{
					if (programUIPacker.ExitCode != 0)
						problems.Add(new MissionExportProblem("Packing of UI data failed. Commandline was \"" + programUIPacker.CommandLine + "\". Exit code was " + programUIPacker.ExitCode.ToString() + ". Output was: " + Environment.NewLine + programUIPacker.StdAll, null, false));
				}
				progressReportDelegate(1f);
			}
		}

		/// <summary>
		/// Three steps against the dev kit named devKitName: delete the remote mission folder, copy
		/// the local X360 output, then copy the shared ui_packed.xml. Progress is reported as 0.25,
		/// 0.75 and 1. Timeouts throw; copy failures and a missing XEDK variable become problems
		/// instead.
		/// </summary>
		public static void DeployMissionToX360(string devKitName, string devKitFolder, string gameDeployDirectoryName, string missionName, string missionGroup, ProgressReport progressReportDelegate, List<MissionExportProblem> problems)
		{
			ExternalProgramInvoker programXbDel = null;
			ExternalProgramInvoker programXbCp = null;
			ExternalProgramInvoker programXbCpUIPacked = null;

			if (string.IsNullOrEmpty(gameDeployDirectoryName))
				throw new Exception("Cannot deploy to X360 because game installation folder is not specified.");

			// The XDK tools are located through this environment variable; without it nothing is
			// deployed.
			string xedkInstallPath = Environment.GetEnvironmentVariable("XEDK");

			if (xedkInstallPath != null)
			{
				string source;
				string target;
				string param;

				// Example: folder "game", group "sp", name "m01" gives
				// xe:\game\data_x360\missions\sp\m01\.
				string targetMissionDirectory = String.Format("xe:\\{0}\\data_x360\\missions\\{1}\\{2}\\", devKitFolder, missionGroup, missionName);
				param = String.Format("/X:{0} /R /H /F {1}", devKitName, targetMissionDirectory);
				using (programXbDel = new ExternalProgramInvoker())
				{
					// Only a timeout counts as failure here; xbdel's exit code is not inspected.
					programXbDel.Invoke(xedkInstallPath + "\\bin\\win32\\xbdel.exe", param, xedkInstallPath + "\\bin\\win32");
					if (programXbDel.WaitForExit(120000) == false)
					{
						throw new Exception("Timeout waiting for xbdel.exe process to exit.");
					}
				}
				progressReportDelegate(0.25f);

				// The source is the X360 output of Export, so Export for Xbox360 must run first.
				source = String.Format("{0}\\data_x360\\missions\\{1}\\{2}\\*", gameDeployDirectoryName, missionGroup, missionName);
				target = String.Format("xe:\\{0}\\data_x360\\missions\\{1}\\{2}\\", devKitFolder, missionGroup, missionName);
				param = String.Format("/X:{0} /R /H /Y /T {1} {2}", devKitName, source, target);
				using (programXbCp = new ExternalProgramInvoker())
				{
					programXbCp.Invoke(xedkInstallPath + "\\bin\\win32\\xbcp.exe", param, xedkInstallPath + "\\bin\\win32");
					if (programXbCp.WaitForExit(120000) == false)
					{
						throw new Exception("Timeout waiting for xbcp.exe process to exit.");
					}
					else
					{
						if (programXbCp.ExitCode != 0)
							problems.Add(new MissionExportProblem("Xbox360 deployment failed. Commandline was \"" + programXbCp.CommandLine + "\". Exit code was " + programXbCp.ExitCode.ToString() + ". Output was: " + Environment.NewLine + programXbCp.StdAll, null, false));
					}
				}
				progressReportDelegate(0.75f);

				string uiPackedFile = String.Format("{0}\\data_x360\\missions\\ui_packed.xml", gameDeployDirectoryName);
				// The file lives at the missions root shared by all missions; if it is absent
				// locally a problem is added and the step is skipped.
				if (File.Exists(uiPackedFile))
				{
					string target2 = String.Format("xe:\\{0}\\data_x360\\missions\\", devKitFolder);
					string param2 = String.Format("/X:{0} /R /H /Y /T {1} {2}", devKitName, uiPackedFile, target2);
					using (programXbCpUIPacked = new ExternalProgramInvoker())
					{
						programXbCpUIPacked.Invoke(xedkInstallPath + "\\bin\\win32\\xbcp.exe", param2, xedkInstallPath + "\\bin\\win32");
						if (programXbCpUIPacked.WaitForExit(120000) == false)
						{
							throw new Exception("Timeout waiting for xbcp.exe process to exit.");
						}
						else
						{
							if (programXbCpUIPacked.ExitCode != 0)
								problems.Add(new MissionExportProblem("Xbox360 deployment failed. Commandline was \"" + programXbCpUIPacked.CommandLine + "\". Exit code was " + programXbCpUIPacked.ExitCode.ToString() + ". Output was: " + Environment.NewLine + programXbCpUIPacked.StdAll, null, false));
						}
					}
				}
				else
				{
					problems.Add(new MissionExportProblem(String.Concat("Cannot find \"", uiPackedFile, "\". This file was not deployed to Xbox360."), null, false));
				}
				progressReportDelegate(1f);
			}
			else
			{
				problems.Add(new MissionExportProblem("Xbox360 deployment failed because XEDK environment variable is not defined. Check your XDK installation.", null, false));
			}
		}

		/// <summary>
		/// Rewrites a variant's export data in place in several phases whose order matters:
		/// component defaults, template inheritance, override merging, template URLs, then
		/// per-instance URLs. Later phases depend on earlier ones, for example URL resolution reads
		/// the "file" data from components already copied down from parents.
		/// </summary>
		private static void PreprocessVariantExportData(VariantExportData ved)
		{
			// Each component's parameter set first takes the defaults of its component definition.
			foreach (EntityTemplateExportData etced in ved.eteds.Values)
			{
				foreach (EntityTemplateComponentExportData etc in etced.etceds)
					etc.psed.Inherit(etc.ced.psed, false);
			}

			// Repeated passes until no template is deferred. A template whose parent has a parent
			// of its own waits until that parent is processed, so the parent's list already
			// contains copies from further up. Example: C→B→A: B copies A's components; C waits,
			// then copies B's list including A's copies. The loop ends only once every deferred
			// parent gets processed, which requires an acyclic parent chain.
			Dictionary<string, bool> processedTemplates = new Dictionary<string, bool>();
			for (; ; )
			{
				bool allDone = true;
				foreach (EntityTemplateExportData etced in ved.eteds.Values)
				{
					if (processedTemplates.ContainsKey(etced.entityTemplateName))
						continue;

					EntityTemplateExportData parentEted = etced.parentEted;
					if (parentEted != null)
					{
						if (parentEted.parentEted != null && !processedTemplates.ContainsKey(parentEted.entityTemplateName))
						{
							// template's ancestors hasn't been processed yet, and there is at least one more level in hierarchy
							// defer processing to later time and go to the next template
							allDone = false;
							continue;
						}

						// Seeded with the child's own component ids so that inherited copies whose
						// ids clash get new names, kept within 15 characters.
						UniqueNameGenerator nameGenerator = new UniqueNameGenerator(15, '_');
						foreach (EntityTemplateComponentExportData etc in etced.etceds)
							nameGenerator.MakeNameUnique(etc.id);

						foreach (EntityTemplateComponentExportData petc in parentEted.etceds)
						{
							// A new ParameterSetExportData built from the parent component's set,
							// so renaming below alters the child's copy rather than the parent's
							// component.
							ParameterSetExportData psed = new ParameterSetExportData(petc.psed);
							EntityTemplateComponentExportData etc = new EntityTemplateComponentExportData(petc.id, psed, petc.ced, petc.url, petc.componentAttributes, petc.ved);
							string newComponentId = nameGenerator.MakeNameUnique(etc.id);
							etc.id = newComponentId;
							// The set name is kept equal to the id because exporters key a
							// component's defaults by the set name.
							etc.psed.name = newComponentId;
							etced.etceds.Add(etc);
						}

						// Template-level defaults inherit the parent template's defaults as well.
						etced.psed.Inherit(parentEted.psed, false);

						processedTemplates.Add(etced.entityTemplateName, true);
					}
				}
				if (allDone)
					break;
			}

			// A child set of the template's root whose name matches a component id holds that
			// component's overrides. It is detached from the root, inherits from the component's
			// own set, and then becomes the component's set, so it is exported once under the
			// component's name.
			foreach (EntityTemplateExportData etced in ved.eteds.Values)
			{
				foreach (EntityTemplateComponentExportData etc in etced.etceds)
				{
					ParameterSetExportData parentPsed = etced.psed.FindParameterSetExportData(etc.id);
					if (parentPsed != null)
					{
						etced.psed.pseds.Remove(parentPsed);
						parentPsed.Inherit(etc.psed, false);
						etc.psed = parentPsed;
					}
				}
			}

			foreach (EntityTemplateExportData etced in ved.eteds.Values)
			{
				foreach (EntityTemplateComponentExportData etc in etced.etceds)
				{
					string url = etc.url;
					if (url.Length > 0)
					{
						url = etc.url;
						string lowercaseUrl = url.ToLower();
						if (lowercaseUrl.StartsWith("file://"))
						{
							// Both prefixes are seven characters long, so Substring(7) keeps
							// everything after them.
							url = url.Substring(7, url.Length - 7);
						}
						else if (lowercaseUrl.StartsWith("none://"))
						{
							url = url.Substring(7, url.Length - 7);
						}
						
						List<string> variableReferences;
						string variableName1;
						string variableKey;
						string variableValue;
						// References with no matching template parameter stay in the URL as
						// %name%.
						variableReferences = FindVariableReferences(url);
						foreach (string variableName2 in variableReferences)
						{
							ParameterExportData ped;
							ped = etced.psed.FindParameterExportData(variableName2);
							if (ped != null)
							{
								variableName1 = "%";
								variableKey = variableName1 + variableName2 + variableName1;
								variableValue = ped.value;
								url = url.Replace(variableKey, variableValue);
							}
						}
						// Over 63 characters is reported but the parameter is still added.
						if (url.Length > 63)
						{
							ved.med.problems.Add(new MissionExportProblem(String.Format("URL of component with ID {0} in template {1} is longer than 63 characters.", etc.id, etced.entityTemplateName), null, true));
						}
						etc.psed.peds.Add(new ParameterExportData("file", "", url, (int)DataTypeExportNames.String, false, ved));
					}
				}
			}

			// The same URL resolution repeated against each instance's own parameters. A
			// per-instance "file" override is added only when at least one reference was
			// substituted. The child set created when missing may stay empty; the XML writer emits
			// nothing for sets without content.
			foreach (EntitySetExportData eseds in ved.eseds.Values)
			{
				foreach (EntityExportData eed in eseds.eeds)
				{
					foreach (EntityTemplateComponentExportData etced in eed.eted.etceds)
					{
						ParameterSetExportData psed;

						if (etced.url.Length > 0)
						{
							psed = eed.rootPsed.FindParameterSetExportData(etced.id);
							if (psed == null)
							{
								psed = new ParameterSetExportData(etced.id, 0, 0, ved);
								eed.rootPsed.pseds.Add(psed);
							}

							string url1 = etced.url;
							string url2 = url1.ToLower();
							if (url2.StartsWith("file://"))
							{
								url1 = url1.Substring(7, url1.Length - 7);
							}
							else if (url2.StartsWith("none://"))
							{
								url1 = url1.Substring(7, url1.Length - 7);
							}

							bool variableFound = false;
							List<string> variableReferences;
							variableReferences = FindVariableReferences(url1);
							foreach (string variableName2 in variableReferences)
							{
								ParameterExportData ped;
								ped = eed.rootPsed.FindParameterExportData(variableName2);
								if (ped != null)
								{
									string variableName1;
									string variableKey;
									string variableValue;

									variableName1 = "%";
									variableKey = variableName1 + variableName2 + variableName1;
									variableValue = ped.value;
									url1 = url1.Replace(variableKey, variableValue);
									variableFound = true;
								}
							}
							if (variableFound)
							{
								if (url1.Length > 63)
								{
									ved.med.problems.Add(new MissionExportProblem(String.Format("URL of component with ID {0} in template {1} is longer than 63 characters.", etced.id, eed.eted.entityTemplateName), null, true));
								}
								psed.peds.Add(new ParameterExportData("file", "", url1, (int)DataTypeExportNames.String, false, ved));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one file per entity set, named from the lowercased set name; for example set
		/// "Startup" gives startup.instances.xml, the name that ExportMission refers to. The count
		/// attribute equals the number of entities in the set.
		/// </summary>
		private static void ExportInstances(string instancesDirectoryName, VariantExportData ved, [MarshalAs(UnmanagedType.U1)] bool binary, Endianness endianness)
		{
			XmlDocument doc;
			foreach (EntitySetExportData eseds in ved.eseds.Values)
			{
				doc = new XmlDocument();
				XmlElement xmlInstances = doc.CreateElement("instances");
				doc.AppendChild(xmlInstances);
				int count = eseds.eeds.Count;
				xmlInstances.SetAttribute("count", count.ToString());
				
				foreach (EntityExportData eed in eseds.eeds)
				{
					ExportInstance(xmlInstances, eed);
				}
				if (binary == true)
				{
					// Binary and text output share the same file name; only the encoding differs.
					EntityDatabase.XmlUtils.SaveBinaryXmlToFile(doc, instancesDirectoryName + "\\" + eseds.entitySetName.ToLower() + ".instances.xml", endianness);
				}
				else
				{
					EntityDatabase.XmlUtils.SaveXmlToFile(doc, instancesDirectoryName + "\\" + eseds.entitySetName.ToLower() + ".instances.xml");
				}
			}
		}

		/// <summary>
		/// Writes name and template attributes, then the instance's child parameter sets under
		/// overrides; parameters placed directly on the instance root are not written.
		/// </summary>
		private static void ExportInstance(XmlNode node, EntityExportData eed)
		{
			XmlElement xmlInstance = node.OwnerDocument.CreateElement("instance");
			node.AppendChild(xmlInstance);
			xmlInstance.SetAttribute("name", eed.markerName);
			xmlInstance.SetAttribute("template", eed.eted.entityTemplateName);

			XmlElement xmlOverrides = node.OwnerDocument.CreateElement("overrides");
			xmlInstance.AppendChild(xmlOverrides);

			foreach (ParameterSetExportData psed in eed.rootPsed.pseds)
			{
				ExportParameterSet(xmlOverrides, psed);
			}
		}

		/// <summary>
		/// Exports every template flagged alwaysExport plus each template used by an entity in the
		/// variant, with the dictionary removing duplicates. Disabled templates are reported and
		/// left out. The result is always the binary templates.dat package, whatever the binary
		/// flag says.
		/// </summary>
		private static void ExportTemplates(string gameDeployDirectory, string templatesDirectoryName, VariantExportData ved, [MarshalAs(UnmanagedType.U1)] bool binary, Endianness endianness)
		{
			string normalizedGameDeployDirectory = Path.GetFullPath(gameDeployDirectory);
			string normalizedTemplatesDirectoryName = Path.GetFullPath(templatesDirectoryName);
			DataItemDictionary templates;
			DataItemPackage package;
			string templatesFilename2;
			BinaryPacker packer;

			Dictionary<EntityTemplateExportData, bool> eteds = new Dictionary<EntityTemplateExportData, bool>();
			foreach (EntityTemplateExportData eted in ved.eteds.Values)
			{
				if (eted.alwaysExport)
				{
					eteds.Add(eted, true);
				}
			}
			foreach (EntitySetExportData eseds in ved.eseds.Values)
			{
				foreach (EntityExportData eed in eseds.eeds)
				{
					if (!eteds.ContainsKey(eed.eted))
					{
						eteds.Add(eed.eted, true);
					}
				}
			}

			templates = new DataItemDictionary("templates");
			foreach (EntityTemplateExportData eted in eteds.Keys)
			{
				if (eted.disabled)
				{
					ved.med.problems.Add(new MissionExportProblem(string.Format("Disabled template \"{0}\" is used by the mission.", eted.entityTemplateName), null, true));
				}
				else
				{
					templates.insert(eted.entityTemplateName, ExportTemplate(eted));
				}
			}

			templatesFilename2 = Path.Combine(normalizedTemplatesDirectoryName, "templates.dat");

			package = new DataItemPackage("templates", templates, "gotm");
			packer = new BinaryPacker();
			// The "entityref" type is registered so that values typed "entityref" by
			// GetDataTypeExportName can be packed as Shortname values.
			packer.getValueCache().getTypes().registerType(new VariantType_EntityRef());
			packer.getValueCache().addTypeBin(new ValueBin<Shortname>(packer.getValueCache().getTypes().getType("entityref")));
			// Byte order follows the platform, matching the binary XML files.
			if (endianness == Endianness.Big)
			{
				packer.LittleEndian = false;
			}
			else
			{
				packer.LittleEndian = true;
			}
			packer.saveAs(templatesFilename2, package);
		}

		/// <summary>
		/// Builds the data item for one template. The components list holds alternating type and
		/// name pairs, starting with the "ofpentity" meta-component and then the sorted components,
		/// all lowercased. The defaults dictionary holds the template's own set under "ofpentity"
		/// and each component's set under its lowercased name. Sets with nothing to export are left
		/// out.
		/// </summary>
		private static DataItem ExportTemplate(EntityTemplateExportData eted)
		{
			DataItemList list = new DataItemList("template");
			DataItemList componentsList;
			DataItemDictionary defaultParametersDict = new DataItemDictionary("defaults");

			componentsList = new DataItemList("components");
			list.append(componentsList);

			componentsList.append(new Variant("type", "sstring", "ofpentity"));
			componentsList.append(new Variant("name", "sstring", "ofpentity"));

			List<EntityTemplateComponentExportData> components = new List<EntityTemplateComponentExportData>();

			components.AddRange(eted.etceds);
			components.Sort(new ComponentsOrderComparer(eted.ved.med.mission));

			foreach (EntityTemplateComponentExportData etced in components)
			{
				componentsList.append(new Variant("type", "sstring", etced.ced.componentName.ToLower()));
				componentsList.append(new Variant("name", "sstring", etced.id.ToLower()));
			}

			list.append(defaultParametersDict);

			// Renames the template's root set so that its defaults key matches the meta-component;
			// repeating this for each platform gives the same result.
			eted.psed.name = "ofpentity";
			DataItem psedDataItem;
			psedDataItem = ExportParameterSet(eted.psed);
			if (psedDataItem != null)
			{
				defaultParametersDict.insert(eted.psed.name.ToLower(), psedDataItem);
			}
			foreach (EntityTemplateComponentExportData etced in eted.etceds)
			{
				DataItem etcedDataItem;
				etcedDataItem = ExportParameterSet(etced.psed);
				if (etcedDataItem != null)
				{
					defaultParametersDict.insert(etced.psed.name.ToLower(), etcedDataItem);
				}
			}

			return list;
		}

		/// <summary>
		/// XML form of a template: size counts the components plus one for "ofpentity". Each sorted
		/// component element is appended inside the "ofpentity" component element, and the defaults
		/// are written through the XML parameter-set writer.
		/// </summary>
		private static void ExportTemplate(XmlNode node, EntityTemplateExportData eted)
		{
			XmlElement xmlTemplate = node.OwnerDocument.CreateElement("template");
			node.AppendChild(xmlTemplate);
			xmlTemplate.SetAttribute("name", eted.entityTemplateName.ToLower());

			XmlElement xmlComponents = node.OwnerDocument.CreateElement("components");
			xmlTemplate.AppendChild(xmlComponents);
			int componentsCount = eted.etceds.Count + 1; // one added for "ofpentity" meta-component
			xmlComponents.SetAttribute("size", componentsCount.ToString());
			XmlElement xmlComponent;
			XmlElement xmlShadowComponent;
			xmlComponent = node.OwnerDocument.CreateElement("component");
			xmlComponents.AppendChild(xmlComponent);
			xmlComponent.SetAttribute("name", "ofpentity");
			xmlComponent.SetAttribute("type", "ofpentity");

			// order components by component type to improve performacne at runtime
			List<EntityTemplateComponentExportData> components = new List<EntityTemplateComponentExportData>();

			components.AddRange(eted.etceds);
			components.Sort(new ComponentsOrderComparer(eted.ved.med.mission));

			// use sorted list of components below
			foreach (EntityTemplateComponentExportData etced in components)
			{
				xmlShadowComponent = node.OwnerDocument.CreateElement("component");
				xmlComponent.AppendChild(xmlShadowComponent);
				xmlShadowComponent.SetAttribute("name", etced.id.ToLower());
				xmlShadowComponent.SetAttribute("type", etced.ced.componentName.ToLower());
			}



			XmlElement xmlDefaults = node.OwnerDocument.CreateElement("defaults");
			xmlTemplate.AppendChild(xmlDefaults);
			eted.psed.name = "ofpentity";
			ExportParameterSet(xmlDefaults, eted.psed);
			foreach (EntityTemplateComponentExportData etced in eted.etceds)
			{
				ExportParameterSet(xmlDefaults, etced.psed);

			}
		}

		/// <summary>
		/// Recursive: child sets come first, then parameters, each keyed by lowercased name.
		/// Returns null when nothing was inserted, so empty sets vanish upward; for example a set
		/// whose only child holds just non-exportable parameters yields null.
		/// </summary>
		private static DataItem ExportParameterSet(ParameterSetExportData psed)
		{
			DataItemDictionary di = new DataItemDictionary(psed.name.ToLower());
			foreach (ParameterSetExportData psed2 in psed.pseds)
			{
				DataItem di2;
				di2 = ExportParameterSet(psed2);
				if (di2 != null)
				{
					di.insert(psed2.name.ToLower(), di2);
				}
			}
			foreach (ParameterExportData ped in psed.peds)
			{
				DataItem di2;
				di2 = ExportParameter(ped);
				if (di2 != null)
				{
					di.insert(ped.name.ToLower(), di2);
				}
			}
			if (di.Length > 0)
			{
				return di;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Throws unless the name is 1 to 15 characters long. A values element is appended only
		/// when a child set produced output or the set has direct parameters. Those parameters
		/// count even if none is exportable, so such a set can be written with no value elements.
		/// Count includes both nested values elements and value elements.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool ExportParameterSet(XmlNode node, ParameterSetExportData psed)
		{
			if (psed.name.Length > 0 && psed.name.Length <= 15)
			{
				XmlElement xmlValues = node.OwnerDocument.CreateElement("values");
				bool xmlValuesHasChildren;

				xmlValuesHasChildren = false;

				for (int i = 0; i < psed.pseds.Count; ++i)
				{
					bool xvhc;
					xvhc = ExportParameterSet(xmlValues, psed.pseds[i]);
					if (xvhc)
						xmlValuesHasChildren = true;
				}

				if (psed.peds.Count > 0)
					xmlValuesHasChildren = true;

				if (xmlValuesHasChildren)
				{
					for (int i = 0; i < psed.peds.Count;  ++i)
					{
						ExportParameter(xmlValues, psed.peds[i]);
					}

					xmlValues.SetAttribute("name", psed.name.ToLower());
					int count = xmlValues.ChildNodes.Count;
					xmlValues.SetAttribute("count", count.ToString());
					node.AppendChild(xmlValues);
				}

				return xmlValuesHasChildren;
			}
			else
			{
				throw new Exception("Invalid ParameterSet name.");
			}
		}

		/// <summary>
		/// Returns null for non-exportable or EntityRef_Refresh parameters and, after reporting a
		/// problem, for types with no export name. Names must be 1 to 15 characters and groups at
		/// most 15, otherwise it throws. Shortname values are lowercased.
		/// </summary>
		private static DataItem ExportParameter(ParameterExportData psed)
		{
			if (!psed.nonExportable && psed.type != (int)DataTypeExportNames.EntityRef_Refresh)
			{
				if (psed.name.Length > 0 && psed.name.Length <= 15)
				{
					if (psed.group.Length > 15)
						throw new Exception("Invalid parameter group.");
					string dataTypeName = GetDataTypeExportName(psed.type);

					if (dataTypeName != null)
					{
						if (psed.type == (int)DataTypeExportNames.Shortname)
						{
							return new Variant(psed.name.ToLower(), dataTypeName, psed.value.ToLower());
						}
						else
						{
							return new Variant(psed.name.ToLower(), dataTypeName, psed.value);
						}
					}
					else
					{
						psed.ved.med.problems.Add(new MissionExportProblem("Cannot export parameter with datatype " + psed.ved.med.mission.DatabaseManager.Database.TableDataType.Find(psed.type).Name + " (parameter " + psed.name + ", group " + psed.group + "). Set parameter to non-exportable in the database to fix this.", null, false));
					}
				}
				else
				{
					throw new Exception("Invalid parameter name.");
				}
			}
			return null;
		}

		/// <summary>
		/// Same checks as the DataItem overload, but the value is written as it stands, with no
		/// lowercasing for shortnames.
		/// </summary>
		private static void ExportParameter(XmlNode node, ParameterExportData ped)
		{
			if (!ped.nonExportable && ped.type != (int)DataTypeExportNames.EntityRef_Refresh)
			{
				if (ped.name.Length > 0 && ped.name.Length <= 15)
				{
					if (ped.group.Length > 15)
						throw new Exception("Invalid parameter group.");
					string dataTypeName = GetDataTypeExportName(ped.type);

					if (dataTypeName != null)
					{
						XmlElement xmlValue = node.OwnerDocument.CreateElement("value");
						node.AppendChild(xmlValue);
						xmlValue.SetAttribute("name", ped.name.ToLower());
						xmlValue.SetAttribute("type", dataTypeName);
						xmlValue.SetAttribute("value", ped.value);
					}
					else
					{
						ped.ved.med.problems.Add(new MissionExportProblem("Cannot export parameter with datatype " + ped.ved.med.mission.DatabaseManager.Database.TableDataType.Find(ped.type).Name + " (parameter " + ped.name + ", group " + ped.group + "). Set parameter to non-exportable in the database to fix this.", null, false));
					}
				}
				else
				{
					throw new Exception("Invalid parameter name.");
				}
			}
		}

		/// <summary>
		/// mission.xml only points at the startup instances file, keeping the %id% placeholder as
		/// literal text.
		/// </summary>
		private static void ExportMission(string directoryName, MissionExportData med, [MarshalAs(UnmanagedType.U1)] bool binary, Endianness endianness)
		{
			XmlDocument doc;

			doc = new XmlDocument();

			XmlElement xmlMission = doc.CreateElement("mission");
			doc.AppendChild(xmlMission);

			XmlElement xmlInstances = doc.CreateElement("instances");
			xmlMission.AppendChild(xmlInstances);
			xmlInstances.SetAttribute("url", "missions/%id%/startup.instances.xml");
			if (binary == true)
			{
				EntityDatabase.XmlUtils.SaveBinaryXmlToFile(doc, directoryName + "\\mission.xml", endianness);
			}
			else
			{
				EntityDatabase.XmlUtils.SaveXmlToFile(doc, directoryName + "\\mission.xml");
			}
		}

		/// <summary>
		/// Writes every script of every entity set in the variant. Plain ASCII .lua is written
		/// unless all scripts are precompiled, or the script is the waypoints script and waypoints
		/// precompiling is on; those cases become .lub instead. Example: all=false, waypoints=true
		/// gives .lub for the waypoints script and .lua for the rest.
		/// </summary>
		private static void ExportScripts(string directoryName, VariantExportData ved, [MarshalAs(UnmanagedType.U1)] bool precompileAllLuaScripts, [MarshalAs(UnmanagedType.U1)] bool precompileWaypointsScript, [MarshalAs(UnmanagedType.U1)] bool swapbytes)
		{
			foreach (EntitySetExportData eseds in ved.eseds.Values)
			{
				foreach (ScriptExportData sed in eseds.seds)
				{
					if (!precompileAllLuaScripts && (!precompileWaypointsScript || !sed.waypointsScript))
					{
						File.WriteAllText(directoryName + "\\" + sed.scriptName + ".lua", sed.script, System.Text.Encoding.ASCII);
					}
					else
					{
						// compile script into .lub
						Lua.LuaCompiler.Compile(directoryName + "\\" + sed.scriptName + ".lub", sed.script, true, swapbytes);
					}
				}
			}
		}

		/// <summary>
		/// Saves the bitmap as PNG beside the target under a "temp_" prefix, then runs
		/// TextureConditioner from the editor's own folder to write the platform texture. A nonzero
		/// exit or a 300-second timeout adds a problem instead of throwing. The finally block
		/// removes the temporary file even when the platform is unknown.
		/// </summary>
		private static void ExportImage(string fileName, Bitmap bitmap, int width, int height, ExportPlatform platform, MissionExportData med)
		{
			string tempFilename;
			string convertedFilename;
			ExternalProgramInvoker programTextureConditioner = null;
			string platformString;

			tempFilename = Path.Combine(Path.GetDirectoryName(fileName), "temp_" + Path.GetFileName(fileName));
			// first convert image to canonical format
			bitmap.Save(tempFilename, ImageFormat.Png);

			convertedFilename = fileName;
			try
			{
				if (platform == ExportPlatform.Win)
				{
					platformString = "win";
				}
				else if (platform == ExportPlatform.Xbox360)
				{
					platformString = "xbox360";
				}
				else if (platform == ExportPlatform.PS3)
				{
					platformString = "ps3";
				}
				else
				{
					throw new InternalError("Unknown platform");
				}

				using (programTextureConditioner = new ExternalProgramInvoker())
				{
					programTextureConditioner.Invoke(Path.GetDirectoryName(Application.ExecutablePath) + "\\TextureConditioner.exe", string.Format("-width {0} -height {1} -{2} \"{3}\" \"{4}\"", width, height, platformString, tempFilename, convertedFilename), Path.GetDirectoryName(Application.ExecutablePath));

					if (programTextureConditioner.WaitForExit(300000) == true)
					{
						if (programTextureConditioner.ExitCode != 0)
							med.problems.Add(new MissionExportProblem("Texture conditioning failed for file \"" + fileName + "\", platform " + platformString + ". Commandline was \"" + programTextureConditioner.CommandLine + "\". Exit code was " + programTextureConditioner.ExitCode.ToString() + ". Output of tool was: " + Environment.NewLine + programTextureConditioner.StdAll, null, false));
					}
					else
					{
						med.problems.Add(new MissionExportProblem("Timeout waiting for TextureConditioner.exe process to exit. Output of tool so far was: " + Environment.NewLine + programTextureConditioner.StdAll, null, false));
					}
				}
			}
			finally
			{
				File.Delete(tempFilename);
			}
		}

		/// <summary>
		/// Pairs % signs in order and returns the text between each pair. Example:
		/// "x/%skin%_%lod%.xml" gives skin and lod; a trailing unpaired % is ignored, and "%%"
		/// yields an empty name.
		/// </summary>
		static private List<string> FindVariableReferences(string text)
		{
			int i, lastDelimiter;
			List<string> variableReferences = new List<string>();

			lastDelimiter = -1;
			for (i = 0; i < text.Length; ++i)
			{
				if (text[i] == '%')
				{
					if (lastDelimiter >= 0)
					{
						variableReferences.Add(text.Substring(lastDelimiter + 1, i - lastDelimiter - 1));
						lastDelimiter = -1;
					}
					else
					{
						lastDelimiter = i;
					}
				}
			}
			return variableReferences;
		}

		/// <summary>
		/// Returns null for any type not listed; callers then report the parameter as not
		/// exportable.
		/// </summary>
		private static string GetDataTypeExportName(int dataType)
		{
			string name = null;

			if (dataType == (int)DataTypeExportNames.Boolean)
			{
				name = "bool";
			}
			else if (dataType == (int)DataTypeExportNames.Float)
			{
				name = "float";
			}
			else if (dataType == (int)DataTypeExportNames.Int)
			{
				name = "int32";
			}
			else if (dataType == (int)DataTypeExportNames.Quaternion)
			{
				name = "quat";
			}
			else if (dataType == (int)DataTypeExportNames.Shortname)
			{
				name = "shortname";
			}
			else if (dataType == (int)DataTypeExportNames.Vector)
			{
				name = "vector3";
			}
			else if (dataType == (int)DataTypeExportNames.EntityRef)
			{
				name = "entityref";
			}
			else if (dataType == (int)DataTypeExportNames.String)
			{
				name = "dstring";
			}
			return name;
		}
	};
};
