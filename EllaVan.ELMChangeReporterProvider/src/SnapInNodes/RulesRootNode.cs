/*
 * Roots the rule tree for one managed client. It loads the rules from a file named after the
 * client in the provider's rules folder and shows them in a list view, with one RuleNode child for
 * each rule of type ELMRule. The actions pane offers creating a rule through the wizard, and
 * enabling or disabling all rules. The RuleCollection is stored in Tag, where child nodes read it
 * back, and every child edits rules in that same collection. After bulk changes the children are
 * cleared and rebuilt from the collection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EllaVan.ELMChangeReporterProvider.Wizard;
using ELMLib;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SnapInLib;
using ManagedObject = EllaVan.ChangeReporterConfigurator.ManagedObject;
using Action = Microsoft.ManagementConsole.Action;

namespace EllaVan.ELMChangeReporterProvider.SnapInNodes
{
	public class RulesRootNode : BaseScopeNode
	{
		private readonly IChangeReporterProviderClientProxy2 m_clientProxy;
		private readonly RuleCollection m_sharedRuleCollection;
		
		private ChangeReporterProvider m_changeReporterProvider;
		private NodeEventHandler m_nodeHandler;

		public RulesRootNode(ScopeNode parentNode, ChangeReporterProvider changeReporterProvider, IChangeReporterProviderClientProxy2 clientProxy)
			: base(false)
		{
			m_changeReporterProvider = changeReporterProvider;
			m_clientProxy = clientProxy;
			// The proxy's ManagedObject must be a configurator ManagedObject, because its Name
			// becomes the rules file name.
			var clientCopy = (ManagedObject)clientProxy.ManagedObject;
			var rulesFilePath = System.IO.Path.Combine(changeReporterProvider.ProviderRulesFolderPath, clientCopy.Name);
			m_sharedRuleCollection = new RuleCollection(rulesFilePath);

			DisplayName = strings.ELMRuleTitle;
			RefreshIcon();
			SelectedImageIndex = ImageIndex;
			Tag = m_sharedRuleCollection;

			var rulesTaskView = new MmcListViewDescription
									{
										DisplayName = _strings.ListView,
										ViewType = typeof(RuleListView)
									};

			ViewDescriptions.Add(rulesTaskView);
			ViewDescriptions.DefaultIndex = 0;

			RefreshMenu();
		}

		/// <summary>
		/// Raised after the wizard adds a rule. Both accessors lock the instance while they change
		/// the handler list.
		/// </summary>
		public event NodeEventHandler RuleNodeAdded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_nodeHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_nodeHandler -= value; }
		}


		public IChangeReporterProviderClientProxy2 ClientProxy { get { return m_clientProxy; } }

		/// <summary>
		/// Children are built lazily on the first expand. A node that already has children is left
		/// as it is, and Refresh does full rebuilds.
		/// </summary>
		protected override void OnExpand(AsyncStatus status)
		{
			if (Children.Count == 0)
			{
				InsertChildren();
			}
		}

		public void InsertChildren()
		{
			foreach (Rule rule in m_sharedRuleCollection)
			{
				if (rule.Type == RuleType.ELMRule)
				{
					InsertRuleNode(rule);
				}
			}
		}

		public void RemoveChild(RuleNode node)
		{
			Children.Remove(node);
		}

		public void RefreshIcon()
		{
			if (m_sharedRuleCollection.Enabled)
				ImageIndex = RuleNode.AddIcon(this, ELMResources.Portfolio_Green_Box);
			else
				ImageIndex = RuleNode.AddIcon(this, ELMResources.Portfolio_Blue_Box);
		}

		internal ScopeNode AddRuleNode(Rule rule)
		{
			return InsertRuleNode(rule);
		}

		private RuleNode InsertRuleNode(Rule rule)
		{
			var newNode = new RuleNode(this, rule);
			Children.Add(newNode);
			return newNode;
		}

		/// <summary>
		/// Drops every existing RuleNode and creates new ones from the collection, then notifies
		/// the view of the update.
		/// </summary>
		public void Refresh()
		{
			Children.Clear();
			RefreshIcon();
			InsertChildren();
			RefreshMenu();
			var er = new NotifyEventArgs();
			er.Action = ActionType.Update;
			NotifyNodes(this,er);
		}

		/// <summary>
		/// Holds two items: Create rule, and an Enable all or Disable all toggle. Later calls only
		/// flip the toggle's label and tag to match the collection's Enabled state.
		/// </summary>
		public void RefreshMenu()
		{
			if (ActionsPaneItems.Count == 0)
			{
				var action = new Action(_strings.CreateRule, string.Empty) {Tag = Item.CreateRule};
				action.Triggered += OnActionTriggered;
				ActionsPaneItems.Add(action);

				if (!m_sharedRuleCollection.Enabled)
				{
					action = new Action(_strings.EnableAllRules, string.Empty) {Tag = Item.EnableAllRules};
					action.Triggered += OnActionTriggered;
				}
				else
				{
					action = new Action(_strings.DisableAllRules, string.Empty) {Tag = Item.DisableAllRules};
					action.Triggered += OnActionTriggered;
				}

				ActionsPaneItems.Add(action);
			}
			else
				for (var i = 0; i < ActionsPaneItems.Count; i++)
				{
					if (!m_sharedRuleCollection.Enabled)
					{
						if ((Item)ActionsPaneItems[i].Tag == Item.DisableAllRules)
						{
							((Action) ActionsPaneItems[i]).DisplayName = _strings.EnableAllRules;
							((Action) ActionsPaneItems[i]).Tag = Item.EnableAllRules;
							break;
						}
					}
					else
					{
						if ((Item)ActionsPaneItems[i].Tag == Item.EnableAllRules)
						{
							((Action) ActionsPaneItems[i]).DisplayName = _strings.DisableAllRules;
							((Action) ActionsPaneItems[i]).Tag = Item.DisableAllRules;
							break;
						}
					}
				}
		}

		private void OnActionTriggered(object sender, ActionEventArgs e)
		{
			var item = (Action)e.Action;
			switch ((Item)item.Tag)
			{
				case Item.CreateRule:
					AddNewRule();
					break;
				case Item.EnableAllRules:
					EnableDisableRule(true);
					break;
				case Item.DisableAllRules:
					EnableDisableRule(false);
					break;
			}
		}

		/// <summary>
		/// Only ELM rules whose state differs from the request are changed and saved. Each such
		/// rule and its including filters take the new state before Refresh rebuilds the tree.
		/// </summary>
		private void EnableDisableRule(bool enableDisable)
		{
			List<Filter>.Enumerator enumer;
			Filter filter;
			foreach (Rule rule in m_sharedRuleCollection)
			{
				if (rule.Type == RuleType.ELMRule)
				{
					if (rule.Enabled != enableDisable)
					{
						rule.Enabled = enableDisable;
						enumer = rule.IncludingFilters.GetEnumerator();
						while (enumer.MoveNext())
						{
							filter = enumer.Current;
							filter.Enabled = enableDisable;
						}
						m_sharedRuleCollection.Save(rule);
					}
				}
			}
			Refresh();
		}

		/// <summary>
		/// Names of the existing ELM rules go to the wizard. The new rule joins the collection only
		/// when the wizard returns OK, and is dropped on any other result. The node is inserted
		/// before RuleNodeAdded is raised with it.
		/// </summary>
		private void AddNewRule()
		{
			var existingNames = new List<string>();
			foreach (Rule rule in m_sharedRuleCollection)
			{
				if (rule.Type == RuleType.ELMRule)
				{
					existingNames.Add(rule.Name);
				}
			}

			var rl = new Rule();
			rl.SendAlerts = true;
			rl.Type = RuleType.ELMRule;

			var newRuleWizard = new NewRuleWizard(rl, existingNames);

			if (newRuleWizard.Start(null) == DialogResult.OK)
			{
				m_sharedRuleCollection.Add(rl);

				var nodeAdded = AddRuleNode(rl);
				if (m_nodeHandler != null)
				{
					m_nodeHandler(this, new NodeEventArgs(nodeAdded));
				}
			}
		}
	}
}
