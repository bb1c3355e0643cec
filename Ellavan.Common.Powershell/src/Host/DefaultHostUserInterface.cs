/*
 * A non-interactive host UI. Every output method, such as Write, WriteLine, warning, verbose,
 * debug and progress, discards its input. Interactive reads and prompts throw
 * NotImplementedException. Credential prompts log a trace error and return the credential given at
 * construction, or null with the parameterless constructor. RawUI returns a
 * DefaultRawUserInterface created with the object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;

namespace Ellavan.Common.Powershell.Host
{
    internal class DefaultHostUserInterface : PSHostUserInterface
    {
        private readonly PSCredential _promptForCredential;

        private PSHostRawUserInterface _rawUI = new DefaultRawUserInterface();

        /// <summary>
        /// The credential is returned to every credential prompt, so scripts that ask for
        /// credentials receive it without user interaction.
        /// </summary>
        public DefaultHostUserInterface(PSCredential promptForCredential)
        {
            _promptForCredential = promptForCredential;
        }

        /// <summary>
        /// Leaves the stored credential null, so credential prompts return null.
        /// </summary>
        public DefaultHostUserInterface()
        {
        }

        public override PSHostRawUserInterface RawUI => _rawUI;

        public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions) => throw new NotImplementedException("The method 'Prompt' is not implemented.");

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice) => throw new NotImplementedException("The method 'PromptForChoice' is not implemented.");

        /// <summary>
        /// Logs that prompting is disabled instead of asking, then hands back the preset
        /// credential.
        /// </summary>
        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            Trace.TraceError(Ellavan.Common.Powershell.Properties.Resources.PSHostUIPromptDisabledError);
            return _promptForCredential;
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            Trace.TraceError(Ellavan.Common.Powershell.Properties.Resources.PSHostUIPromptDisabledForCredentialError);
            return _promptForCredential;
        }

        public override string ReadLine() => throw new NotImplementedException("The method 'ReadLine' is not implemented.");

        public override SecureString ReadLineAsSecureString() => throw new NotImplementedException("The method 'ReadLineAsSecureString' is not implemented.");

        /// <summary>
        /// Output is dropped, so nothing written by scripts to the host is kept; only the pipeline
        /// results reach the caller.
        /// </summary>
        public override void Write(string value)
        {
        }

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
        }

        public override void WriteDebugLine(string message)
        {
        }

        public override void WriteErrorLine(string value)
        {
        }

        public override void WriteLine()
        {
        }

        public override void WriteLine(string value)
        {
        }

        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
        }

        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }

        public override void WriteVerboseLine(string message)
        {
        }

        public override void WriteWarningLine(string message)
        {
        }
    }
}
