/*
 * Turns a ParameterSet tree into records holding nested set records and parameter records. The
 * ParameterSet constructor names the record after its owner and recurses into nested sets,
 * skipping those tied to a top-level "metadata" folder. It then wraps each parameter and merges in
 * the attached ParameterBlock's set through Inherit. Inherit matches records by name, keeps
 * existing parameters and adds only missing ones.
 */
using System;
using System.Collections.Generic;
using EntityDatabase;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MissionEditor
{
	public class ParameterSetExportData
	{
		public VariantExportData ved;
		public string name;
		public long id;
		public long parentId;
		public readonly List<ParameterSetExportData> pseds;
		public readonly List<ParameterExportData> peds;

		public ParameterSetExportData(ParameterSetExportData psed)
		{
			this.ved = psed.ved;
			this.name = psed.name;
			this.id = psed.id;
			this.parentId = psed.parentId;
			this.pseds = new List<ParameterSetExportData>();
			this.peds = new List<ParameterExportData>();

			// Nested records and parameters are copied recursively into fresh lists, so later
			// changes to the copy's lists leave the source untouched.
			foreach (ParameterSetExportData pset in psed.pseds)
				this.pseds.Add(new ParameterSetExportData(pset));

			foreach (ParameterExportData param in psed.peds)
				this.peds.Add(new ParameterExportData(param));
		}

		public ParameterSetExportData(ParameterSet pset, VariantExportData ved)
		{
			this.ved = ved;
			this.id = pset.ID;

			this.pseds = new List<ParameterSetExportData>();
			this.peds = new List<ParameterExportData>();

			// The owner decides the name. Entity templates, components and parameter blocks give
			// "Root", a template component gives its ID, and a nesting gives its NestedAs name;
			// any other owner throws.
			if (pset.Owner is EntityTemplate)
			{
				this.name = "Root";
			}
			else
			{
				EntityTemplateComponent etc = pset.Owner as EntityTemplateComponent;

				if (etc != null)
				{
					this.name = etc.ID.Text;
				}
				else
				{
					ParameterSetNesting psn = pset.Owner as ParameterSetNesting;

					if (psn != null)
					{
						this.name = psn.NestedAs.Text;
					}
					else if (pset.Owner is Component)
					{
						this.name = "Root";
					}
					else if (pset.Owner is ParameterBlock)
					{
						this.name = "Root";
					}
					else
						throw new Exception("Invalid parameter set owner.");
				}
			}

			// nested parameter sets
			foreach (ParameterSetNesting psn in pset.NestedParameterSets)
			{
				// check whether the set is used in the metadata folder
				bool inMetadataFolder = false;
				ParameterSet set = psn.NestedParameterSet;
				// Walks from the nested set up through ParentParameterSet. If any set on that
				// chain has a ParameterBlock whose top-level folder is named "metadata" (in any
				// case), the nested set is left out.
				while (set != null)
				{
					ParameterBlock paramBlock = set.ParameterBlock;

					if (paramBlock != null)
					{
						Folder folder = paramBlock.Folder;

						while (folder.ParentFolder != null)
							folder = folder.ParentFolder;

						if (folder.Name.Text.ToLower() == "metadata")
						{
							inMetadataFolder = true;
							break;
						}
					}

					set = set.ParentParameterSet;
				}

				if (!inMetadataFolder)
					this.pseds.Add(new ParameterSetExportData(psn.NestedParameterSet, ved));
			}

			// parameters
			foreach (Parameter param in pset.Parameters)
				this.peds.Add(new ParameterExportData(param, ved));

			// inheritance
			ParameterBlock pb = pset.ParameterBlock;

			// Own parameters and nested sets are added first, so Inherit only fills gaps. The
			// block's values never overwrite this set's values, and same-named nested sets merge
			// instead of duplicating.
			if (pb != null)
			{
				ParameterSetExportData inPSED = new ParameterSetExportData(pb.ParameterSet, ved);
				Inherit(inPSED, false);
				this.parentId = 0;
			}
			else
			{
				ParameterSet ps = pset.ParentParameterSet;

				if (ps != null)
				{
					this.parentId = ps.ID;
				}
				else
				{
					this.parentId = 0;
				}
			}
		}

		public ParameterSetExportData(string name, long id, long parentId, VariantExportData ved)
		{
			this.ved = ved;

			this.name = name;
			this.id = id;
			this.parentId = parentId;

			this.pseds = new List<ParameterSetExportData>();
			this.peds = new List<ParameterExportData>();
		}

		public ParameterSetExportData FindParameterSetExportData(string name)
		{
			foreach (ParameterSetExportData psed in this.pseds)
				if (psed.name == name)
					return psed;

			return null;
		}

		public ParameterExportData FindParameterExportData(string name, string group)
		{
			foreach (ParameterExportData ped in this.peds)
				if (ped.name == name && ped.group == group)
					return ped;

			return null;
		}

		public ParameterExportData FindParameterExportData(string name)
		{
			foreach (ParameterExportData ped in this.peds)
				if (ped.name == name)
					return ped;

			return null;
		}

		// similar to entity database's parameter set inheritance

		public void Inherit(ParameterSetExportData psed, [MarshalAs(UnmanagedType.U1)] bool generateNewPsetIDs)
		{
			// Nested records are matched by name, and the first match wins. A missing one is
			// created empty with parentId 0 and an id of 0 when generateNewPsetIDs is set (the
			// source id otherwise), then filled by recursion, which copies it.
			foreach (ParameterSetExportData newPsed in psed.pseds)
			{
				ParameterSetExportData oldPsed = this.FindParameterSetExportData(newPsed.name);


				if (oldPsed != null)
				{
					oldPsed.Inherit(newPsed, generateNewPsetIDs);
				}
				else
				{
					long id;
					if (generateNewPsetIDs)
						id = 0;
					else
						id = newPsed.id;

					oldPsed = new ParameterSetExportData(newPsed.name, id, 0, psed.ved);
					oldPsed.Inherit(newPsed, generateNewPsetIDs);

					this.pseds.Add(oldPsed);
				}
			}

			foreach (ParameterExportData newPed in psed.peds)
			{
				ParameterExportData oldPed = this.FindParameterExportData(newPed.name, newPed.group);

				// Parameters match on name and group together, and an existing one keeps its
				// value. For example, if this holds Speed/Move = 5 and the source holds Speed/Move
				// = 3 and Armor/Def = 10, the result keeps 5 and gains Armor/Def = 10.
				if (oldPed == null)
				{
					ParameterExportData ped = new ParameterExportData(newPed.name, newPed.group, newPed.value, newPed.type, newPed.nonExportable, psed.ved);
					this.peds.Add(ped);
				}
			}
		}
	}
}
