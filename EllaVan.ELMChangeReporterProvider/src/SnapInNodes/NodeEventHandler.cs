/*
 * Declares the handler signature for events carrying a sender and NodeEventArgs.
 */
using EllaVan.ELMChangeReporterProvider.Helpers;

namespace EllaVan.ELMChangeReporterProvider.SnapInNodes
{
	public delegate void NodeEventHandler(object sender, NodeEventArgs e);
}
