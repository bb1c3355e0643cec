/*
 * Represents one alert rule as a scope node in the console tree, with its name and description, an
 * edit form view and an actions-pane item that switches the rule on or off. Toggling, renaming and
 * deleting all write through to the rule's own RuleCollection. Toggling also copies the rule's
 * enabled flag onto its filters and refreshes the icon and menu of the parent RulesRootNode. Icons
 * go through the static AddIcon, which keeps one small image for each distinct picture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using EllaVan.ELMChangeReporterProvider.Forms;
using ELMLib;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using EllaVanLib;
using EllaVan.SnapInLib;
using EllaVan.ChangeReporterProviderInterfaces;
using Action = Microsoft.ManagementConsole.Action;

namespace EllaVan.ELMChangeReporterProvider.SnapInNodes
{
	public class RuleNode : BaseScopeNode
	{
		private readonly Rule m_rule;

		public RuleNode(ScopeNode parentNode, Rule rule)
			: base(true)
		{
			m_rule = rule;
			DisplayName = m_rule.Name;
			SubItemDisplayNames.Add(m_rule.Description);
			SetIcon();

			Tag = m_rule;

			EnabledStandardVerbs = StandardVerbs.Delete;

			var ruleTaskView = new FormViewDescription
							   	{
									DisplayName = _strings.EditRuleFormViewDisplayName,
									ControlType = typeof(RuleUserControl),
									ViewType = typeof(RuleFormView)
							   	};
			
			ViewDescriptions.Add(ruleTaskView);
			ViewDescriptions.DefaultIndex = 0;

			SetMenu();
		}

		public Rule Rule { get { return m_rule; } }

		/// <summary>
		/// The node is deleted only after the user answers Yes: the rule is removed from its
		/// collection first, then the node from its parent, which must be a RulesRootNode.
		/// </summary>
		protected override void OnDelete(SyncStatus status)
		{
			var messageBoxParameters = new MessageBoxParameters
										   {
											   Caption = ToolStrings.DeleteTitle,
											   Buttons = MessageBoxButtons.YesNo,
											   Icon = MessageBoxIcon.Question,
											   Text = ToolStrings.AreYouSureDelete.Replace("{ITEM}", m_rule.Name)
										   };

			if (SnapIn.Console.ShowDialog(messageBoxParameters) == DialogResult.Yes)
			{
				m_rule.RuleCollection.Remove(m_rule);
				((RulesRootNode)Parent).RemoveChild(this);
			}
		}

		protected override void OnRename(string newText, SyncStatus status)
		{
			// An empty new name is ignored. Otherwise the rule is saved before the tree label
			// changes.
			if (newText.Length != 0)
			{
				m_rule.Name = newText;
				m_rule.RuleCollection.Save(m_rule);
				DisplayName = newText;
			}
		}

		public static int AddIcon(ScopeNode parentNode, Icon icon)
		{
			return AddIcon(parentNode, icon, false);
		}

		/// <summary>
		/// Scales the icon to 16x16. Unless forceAdd is set, it looks up the image hash in the
		/// session ImagesLibrary so that an identical picture reuses its index. With an empty list,
		/// the first green icon is added at index 0, and later green icons get 0 again. A null icon
		/// returns 0 and leaves the node unchanged.
		/// </summary>
		public static int AddIcon(ScopeNode node, Icon icon, bool forceAdd)
		{
			if (icon == null)
				return 0;

			var snapIn = (SnapIn)node.SnapIn;

			int newIconIndex;
			var imgSmall = new Icon(icon, 16, 16);

			if (!forceAdd)
			{
				byte[] hash = ImageTools.GetImageHash(imgSmall.ToBitmap());
				Encoding enc = Encoding.UTF8;
				var key = enc.GetString(hash);
				if (sessioninterfaces.ImagesLibrary.ContainsKey(key))
					newIconIndex = (int)sessioninterfaces.ImagesLibrary.GetValue(key);
				else
				{
					snapIn.SmallImages.Add(imgSmall);
					newIconIndex = snapIn.SmallImages.Count - 1;
					sessioninterfaces.ImagesLibrary.Add(key, newIconIndex);
				}
			}
			else
			{
				snapIn.SmallImages.Add(imgSmall);
				newIconIndex = snapIn.SmallImages.Count - 1;
			}

			node.ImageIndex = newIconIndex;
			node.SelectedImageIndex = newIconIndex;
			return newIconIndex;
		}

		/// <summary>
		/// Keeps a single toggle action. The first call creates an Enable or Disable item to match
		/// the rule, and later calls flip that item's label and tag.
		/// </summary>
		private void SetMenu()
		{
			if (ActionsPaneItems.Count == 0)
			{
				Action action = new Action();
				if (!m_rule.Enabled)
				{
					action = new Action(_strings.EnableRule, string.Empty) {Tag = Item.EnableAlert};	
				}
				else
				{
					action = new Action(_strings.DisableRule, string.Empty) { Tag = Item.DisableAlert };
				}

				action.Triggered += OnActionTriggered;


				ActionsPaneItems.Add(action);
			}
			else
			{
				for (var i = 0; i < ActionsPaneItems.Count; i++)
				{
					if (!m_rule.Enabled)
					{
						if ((Item)ActionsPaneItems[i].Tag == Item.DisableAlert)
						{
							((Action) ActionsPaneItems[i]).DisplayName = _strings.EnableRule;
							((Action) ActionsPaneItems[i]).Tag = Item.EnableAlert;
							break;
						}
					}
					else
					{
						if ((Item) ActionsPaneItems[i].Tag == Item.EnableAlert)
						{
							((Action) ActionsPaneItems[i]).DisplayName = _strings.DisableRule;
							((Action) ActionsPaneItems[i]).Tag = Item.DisableAlert;
							break;
						}
					}
				}
			}
		}

		
		/// <summary>
		/// The flag is set first so that the menu, the icon and the parent refresh all read the new
		/// state.
		/// </summary>
		private void EnableDisableAlert(bool isEnable)
		{
			m_rule.Enabled = isEnable;
			SetMenu();
			SetIcon();
			var er = new NotifyEventArgs();
			er.Action = ActionType.Update;
			NotifyNodes(this, er);
			UpdateRuleCollectionAndRoot();
		}

		/// <summary>
		/// Copies the rule's enabled flag onto every including and excluding filter, then saves the
		/// rule.
		/// </summary>
		private void UpdateFilterCollection()
		{
			foreach (var filter in m_rule.IncludingFilters)
			{
				filter.Enabled = m_rule.Enabled;
			}

			foreach (var filter in m_rule.ExcludingFilters)
			{
				filter.Enabled = m_rule.Enabled;
			}

			m_rule.RuleCollection.Save(m_rule);
		}


		public void Refresh()
		{
			this.SetMenu();
			UpdateRuleCollectionAndRoot();
		}


		/// <summary>
		/// With no parent the method returns early, so the filters are not synced and the rule is
		/// not saved.
		/// </summary>
		private void UpdateRuleCollectionAndRoot()
		{
			if (Parent == null)
			{
				return;
			}

			var root = (RulesRootNode)Parent;
			var collection = (RuleCollection) root.Tag;

			root.RefreshIcon();
			root.RefreshMenu();
			UpdateFilterCollection();
		}


		private void OnActionTriggered(object sender, ActionEventArgs e)
		{
			var item = (Action)e.Action;

			switch ((Item)item.Tag)
			{
				case Item.EnableAlert:
					EnableDisableAlert(true);
					break;
				case Item.DisableAlert:
					EnableDisableAlert(false);
					break;
			}
		}

		private void SetIcon()
		{
			if (m_rule.Enabled)
				ImageIndex = AddIcon(this, ELMResources.Portfolio_Green_Box);
			else
				ImageIndex = AddIcon(this, ELMResources.Portfolio_Blue_Box);
		}
	}
}
