namespace EllaVan.SQLReportViewer
{
	using Microsoft.ManagementConsole;
	using Microsoft.ManagementConsole.Advanced;

	/// <summary>
	/// SQL Reports Viewer namespace extension.
	/// </summary>
	[SnapInSettings("{F18CC0B2-CEC5-403a-9418-36A12DCE232F}",
		DisplayName="SQL Report Viewer",
		Description="Advanced SQL Reports View.")]
	[ExtendsNodeType("FF38C1D0-70D5-4a1a-83A7-44F295204E71")]
	public class SQLReportViewer: NamespaceExtension
	{
		/// <summary>
		/// Initializes the namespace and adds a node to it.
		/// </summary>
		protected override void OnInitialize()
        {
            // The extension adds one child node under each console node of the extended type it is
            // attached to.
            ScopeNode rootNode = new ScopeNode();

            rootNode.DisplayName = "SQL Report Viewer";
            // PrimaryNode is the extended node, so the report node appears beneath it rather than
            // as a standalone root.
            this.PrimaryNode.Children.Add(rootNode);
        }
	}
}
