/*
 * Holds the agent options resolved for one domain controller. The private setters mean values can
 * only be set through the constructor, so an instance cannot be changed after it is built.
 */
namespace Ellavan.ADA.Common
{
    public class AgentSettings
    {
        private bool _useAgent;
        private SkipOption _skipOption;
        private bool _suppressWarning;

        public AgentSettings(bool useAgent, SkipOption skipOption, bool suppressWarning)
        {
            UseAgent = useAgent;
            SkipOption = skipOption;
            SuppressWarning = suppressWarning;
        }

        public bool UseAgent
        {
            get { return _useAgent; }
            private set { _useAgent = value; }
        }

        public SkipOption SkipOption
        {
            get { return _skipOption; }
            private set { _skipOption = value; }
        }

        public bool SuppressWarning
        {
            get { return _suppressWarning; }
            private set { _suppressWarning = value; }
        }

        /// <summary>
        /// Used in trace messages, for example
        /// "UseAgent=True;SkipOption=None;SuppressWarning=False" for the file defaults with
        /// useAgent true.
        /// </summary>
        public override string ToString()
        {
            return
                $"UseAgent={UseAgent};" +
                $"SkipOption={SkipOption};" +
                $"SuppressWarning={SuppressWarning}";
        }
    }
}
