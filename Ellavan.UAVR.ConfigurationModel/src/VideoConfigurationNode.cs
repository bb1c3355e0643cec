/*
 * Wraps a node holding video recording settings and exposes typed properties that read and write
 * its attributes. The constructor renames the node to VideoConfiguration and adds defaults for
 * absent attributes: FPS 1, IdlePeriod 5000, BitLoss 2 and KeyFrames 500, with recording and gray
 * scale turned on. FPS is stored as an invariant-culture string, while the other values go through
 * the node's typed setters.
 */
using System;
using Ellavan.AuditCore;
using System.Globalization;

namespace Ellavan.UAVR.ConfigurationModel
{
	public class VideoConfigurationNode : IACNodeCompatible, IDisposable
	{
		private readonly IACNode NodeReference;
		/// <summary>
		/// Holds the same literal that CheckNode writes as the node name.
		/// </summary>
		public const string VideoConfigurationRoot = "VideoConfiguration";

		public VideoConfigurationNode(IACNode node)
		{
			NodeReference = node;
			CheckNode();
		}

		private void CheckNode()
		{
			// Any other name is overwritten, so a wrapped node ends up named VideoConfiguration
			// whatever it was called before.
			if (!NodeReference.Name.Equals("VideoConfiguration"))
				NodeReference.Name = "VideoConfiguration";

			if (NodeReference.CheckAttribute("RecordingEnabled") == null)
				NodeReference.SetAttribute("RecordingEnabled", true);

			if (NodeReference.CheckAttribute("FPS") == null)
				NodeReference.SetAttribute("FPS", ConvertFpsToString(1.0));

			if (NodeReference.CheckAttribute("IdlePeriod") == null)
				NodeReference.SetAttribute("IdlePeriod", 5000);

			if (NodeReference.CheckAttribute("BitLoss") == null)
				NodeReference.SetAttribute("BitLoss", 2);

			if (NodeReference.CheckAttribute("KeyFrames") == null)
				NodeReference.SetAttribute("KeyFrames", 500);

			if (NodeReference.CheckAttribute("GrayScale") == null)
				NodeReference.SetAttribute("GrayScale", true);
		}

		public bool RecordingEnabled
		{
			get { return NodeReference.GetAttributeBool("RecordingEnabled"); }
			set { NodeReference.SetAttribute("RecordingEnabled", value); }
		}

		public double Fps
		{
			get
			{
				string valueString = NodeReference.GetAttributeString("FPS");
				return ConvertStringToFps(valueString);
			}
			set { NodeReference.SetAttribute("FPS", ConvertFpsToString(value)); }
		}

		public int IdlePeriod
		{
			get { return NodeReference.GetAttributeInt32("IdlePeriod"); }
			set { NodeReference.SetAttribute("IdlePeriod", value); }
		}

		public int BitLoss
		{
			get { return NodeReference.GetAttributeInt32("BitLoss"); }
			set { NodeReference.SetAttribute("BitLoss", value); }
		}

		public int KeyFrames
		{
			get { return NodeReference.GetAttributeInt32("KeyFrames"); }
			set { NodeReference.SetAttribute("KeyFrames", value); }
		}

		public bool GrayScale
		{
			get { return NodeReference.GetAttributeBool("GrayScale"); }
			set { NodeReference.SetAttribute("GrayScale", value); }
		}

		/// <summary>
		/// Invariant culture keeps the stored text independent of the machine locale, so 29.97 is
		/// written as "29.97" even where the decimal separator is a comma.
		/// </summary>
		private static string ConvertFpsToString(double fps)
		{
			return fps.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns 1.0 when the text is null or cannot be parsed. Because of AllowThousands,
		/// "1,000" reads as 1000.
		/// </summary>
		private static double ConvertStringToFps(string valueString)
		{
			double fps;
			return double.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fps) ? fps : 1.0;
		}

		public IACNode GetNode()
		{
			return NodeReference.CloneNode(true);
		}

		public void Dispose()
		{
			if (NodeReference != null)
				NodeReference.Dispose();
		}
	}
}
