/*
 * Base for task reports that never have a description and return empty text.
 */
namespace Ellavan.Spa.Common.Sit.Task {
    internal abstract class NoDescriptionTaskReport : TaskReport {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription() => string.Empty;
    }
}
