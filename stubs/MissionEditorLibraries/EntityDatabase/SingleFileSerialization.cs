// Stand-in for the maker's EntityDatabase library (not to be had): loads a database kept in one
// XML file. The format is this stand-in's own:
//   <EntityDatabase>
//     <ParameterBlock Name="fireteam" Folder="Metadata/Units" Parent="">  parameters, nestings  </ParameterBlock>
//     <Component Name="Transform">  parameters, nestings  </Component>
//     <EntityTemplate Name="Rifleman" ID="12" Parent="Soldier" Folder="Units" FlagMask="">
//       <Component ID="transform" Type="Transform" URL="" Attributes="a,b"> parameters, nestings </Component>
//       parameters, nestings
//     </EntityTemplate>
//   </EntityDatabase>
// A parameter is <Parameter Name="" Group="" Type="Float" Value="" NonExportable="false"/> (Type:
// a DataTypes.DataType name or number); a nesting is <Nesting As="" Block=""> parameters,
// nestings </Nesting>. A template's nesting named as one of its components overrides that
// component's parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using DataTypes;

namespace EntityDatabase
{
	public static class SingleFileSerialization
	{
		public static void LoadSingleFile(Database database, string fileName)
		{
			new Loader(database).Load(XmlUtils.LoadXmlFromFile(fileName, true));
		}

		class Loader
		{
			readonly Database m_db;
			readonly Dictionary<EntityTemplate, XmlElement> m_templateNodes = new Dictionary<EntityTemplate, XmlElement>();
			readonly HashSet<EntityTemplate> m_resolved = new HashSet<EntityTemplate>();
			long m_nextSetId = 1;

			public Loader(Database db) { m_db = db; }

			public void Load(XmlDocument doc)
			{
				XmlElement root = doc.DocumentElement;
				List<XmlElement> elements = root.ChildNodes.OfType<XmlElement>().ToList();
				foreach (XmlElement e in elements.Where(e => e.Name == "ParameterBlock"))
				{
					ParameterBlock block = new ParameterBlock { Name = new ShortName(e.GetAttribute("Name")), Folder = GetFolder(e.GetAttribute("Folder")) };
					block.ParameterSet = NewSet(block, null);
					block.ParameterSet.ParameterBlock = block;
					m_db.TableParameterBlock.Add(block);
				}
				foreach (XmlElement e in elements.Where(e => e.Name == "ParameterBlock"))
				{
					ParameterBlock block = FindBlock(e.GetAttribute("Name"));
					if (e.GetAttribute("Parent").Length > 0)
						block.ParameterSet.ParentParameterSet = FindBlock(e.GetAttribute("Parent")).ParameterSet;
				}
				foreach (XmlElement e in elements.Where(e => e.Name == "ParameterBlock"))
					ReadContents(FindBlock(e.GetAttribute("Name")).ParameterSet, e, null);
				foreach (XmlElement e in elements.Where(e => e.Name == "Component"))
				{
					Component component = new Component { Name = new ShortName(e.GetAttribute("Name")) };
					component.ParameterSet = NewSet(component, null);
					m_db.TableComponent.Add(component);
					ReadContents(component.ParameterSet, e, null);
				}
				long nextTemplateId = 1;
				foreach (XmlElement e in elements.Where(e => e.Name == "EntityTemplate"))
				{
					EntityTemplate et = new EntityTemplate
					{
						Name = new ShortName(e.GetAttribute("Name")),
						Folder = GetFolder(e.GetAttribute("Folder")),
						FlagMask = e.GetAttribute("FlagMask"),
					};
					et.ID = e.HasAttribute("ID") ? long.Parse(e.GetAttribute("ID"), CultureInfo.InvariantCulture) : nextTemplateId;
					nextTemplateId = Math.Max(nextTemplateId, et.ID) + 1;
					if (m_db.TableEntityTemplate.Find(et.Name) != null || m_db.TableEntityTemplate.Find(et.ID) != null)
						throw new FormatException("Template " + et.Name.Text + " (id " + et.ID + ") is defined twice.");
					m_db.TableEntityTemplate.Add(et);
					m_templateNodes.Add(et, e);
				}
				foreach (EntityTemplate et in m_templateNodes.Keys)
					Resolve(et, new HashSet<EntityTemplate>());
			}

			void Resolve(EntityTemplate et, HashSet<EntityTemplate> path)
			{
				if (m_resolved.Contains(et))
					return;
				if (!path.Add(et))
					throw new FormatException("Template " + et.Name.Text + " inherits from itself.");
				XmlElement e = m_templateNodes[et];
				if (e.GetAttribute("Parent").Length > 0)
				{
					et.ParentTemplate = m_db.TableEntityTemplate.Find(new ShortName(e.GetAttribute("Parent")));
					if (et.ParentTemplate == null)
						throw new FormatException("Parent template " + e.GetAttribute("Parent") + " of " + et.Name.Text + " is not in the database.");
					Resolve(et.ParentTemplate, path);
				}
				et.ParameterSet = NewSet(et, et.ParentTemplate == null ? null : et.ParentTemplate.ParameterSet);
				foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>().Where(c => c.Name == "Component"))
				{
					Component component = m_db.TableComponent.Rows.FirstOrDefault(x => x.Name == new ShortName(c.GetAttribute("Type")));
					if (component == null)
						throw new FormatException("Component " + c.GetAttribute("Type") + " of template " + et.Name.Text + " is not in the database.");
					EntityTemplateComponent etc = new EntityTemplateComponent { ID = new ShortName(c.GetAttribute("ID")), Component = component, URL_Resource = c.GetAttribute("URL") };
					etc.ComponentAttributes.AddRange(c.GetAttribute("Attributes").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
					etc.ParameterSet = NewSet(etc, component.ParameterSet);
					ReadContents(etc.ParameterSet, c, null);
					et.m_components.Add(etc);
				}
				ReadContents(et.ParameterSet, e, et);
				m_resolved.Add(et);
			}

			/// <summary>Reads the parameters and nestings of an element into the set.</summary>
			void ReadContents(ParameterSet set, XmlElement e, EntityTemplate template)
			{
				foreach (XmlElement p in e.ChildNodes.OfType<XmlElement>().Where(x => x.Name == "Parameter"))
				{
					string type = p.GetAttribute("Type");
					int typeId;
					if (!int.TryParse(type, NumberStyles.Integer, CultureInfo.InvariantCulture, out typeId))
						typeId = (int)(DataType)Enum.Parse(typeof(DataType), type, true);
					Parameter parameter = new Parameter
					{
						m_database = m_db,
						Name = new ShortName(p.GetAttribute("Name")),
						Group = new ShortName(p.GetAttribute("Group")),
						DataTypeID = typeId,
						ValueString = p.GetAttribute("Value"),
						NonExportable = p.GetAttribute("NonExportable") == "true",
						ParameterSet = set,
					};
					Parameter.ParseValue(typeId, parameter.ValueString);
					set.m_parameters.Add(parameter);
					m_db.TableParameter.Add(parameter);
				}
				foreach (XmlElement n in e.ChildNodes.OfType<XmlElement>().Where(x => x.Name == "Nesting"))
				{
					ShortName nestedAs = new ShortName(n.GetAttribute("As"));
					ParameterBlock block = n.GetAttribute("Block").Length > 0 ? FindBlock(n.GetAttribute("Block")) : null;
					ParameterSet parent = null;
					for (ParameterSet up = set.ParentParameterSet; up != null && parent == null; up = up.ParentParameterSet)
					{
						ParameterSetNesting same = up.GetParameterSetNesting(nestedAs);
						if (same != null)
							parent = same.NestedParameterSet;
					}
					if (parent == null && block != null)
						parent = block.ParameterSet;
					if (parent == null && template != null)
					{
						EntityTemplateComponent etc = template.EntityTemplateComponents.Concat(template.InheritedEntityTemplateComponents).FirstOrDefault(c => c.ID == nestedAs);
						if (etc != null)
							parent = etc.ParameterSet;
					}
					ParameterSetNesting nesting = new ParameterSetNesting { NestedAs = nestedAs, ParentParameterSet = set };
					nesting.NestedParameterSet = NewSet(nesting, parent);
					nesting.NestedParameterSet.ParameterBlock = block ?? (parent == null ? null : parent.ParameterBlock);
					ReadContents(nesting.NestedParameterSet, n, null);
					set.m_nestings.Add(nesting);
					m_db.TableParameterSetNesting.Add(nesting);
				}
			}

			ParameterSet NewSet(object owner, ParameterSet parent)
			{
				ParameterSet set = new ParameterSet { ID = m_nextSetId++, Owner = owner, ParentParameterSet = parent };
				m_db.TableParameterSet.Add(set);
				return set;
			}

			ParameterBlock FindBlock(string name)
			{
				ParameterBlock block = m_db.TableParameterBlock.Rows.FirstOrDefault(b => b.Name == new ShortName(name));
				if (block == null)
					throw new FormatException("Parameter block " + name + " is not in the database.");
				return block;
			}

			/// <summary>The folder of a path such as "Units/Infantry", made on first use.</summary>
			Folder GetFolder(string path)
			{
				Folder folder = null;
				foreach (string name in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Folder parent = folder;
					folder = m_db.TableFolder.Rows.FirstOrDefault(f => f.ParentFolder == parent && f.Name == new ShortName(name));
					if (folder == null)
					{
						folder = new Folder(new ShortName(name), parent);
						m_db.TableFolder.Add(folder);
					}
				}
				return folder;
			}
		}
	}
}
