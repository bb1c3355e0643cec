using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Helper methods for checking installed products and for downloading and running installers.
/// </summary>
internal sealed class InstallerHelper
{
    /// <summary>
    /// Calls MsiGetProductInfo to get product metadata.
    /// </summary>
    /// <param name="product">Product code</param>
    /// <param name="property">Product propety name</param>
    /// <param name="value">Output value</param>
    /// <param name="pcchValueBuf">Buffer for product metadata</param>
    /// <returns>Windows Error code</returns>
    [DllImport("msi.dll", EntryPoint = "MsiGetProductInfo", CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern int GetProductInfo(string product, string property, StringBuilder value, ref int pcchValueBuf);

    /// <summary>
    /// Calls MsiEnumRelatedProducts to find a product by its upgrade code.
    /// </summary>
    /// <param name="upgradeCode">Upgrade code of the related products</param>
    /// <param name="reserved">Reserved, must be 0</param>
    /// <param name="productIndex">Index of the product to return</param>
    /// <param name="productBuffer">Buffer receiving the product code</param>
    /// <returns>Windows Error code</returns>
    [DllImport("msi.dll", EntryPoint = "MsiEnumRelatedProducts")]
    private static extern uint MsiEnumRelatedProducts(string upgradeCode, uint reserved, uint productIndex, StringBuilder productBuffer);

    /// <summary>
    /// Determine if a product with the expected name prefix is installed.
    /// </summary>
    /// <returns>True/false</returns>
    public static bool HasInstalledMatch()
    {
        List<string> installedProducts = EnumerateInstalledProducts();
        return installedProducts.Any(productName => productName.StartsWith(ResourceLookup.co(-363062181)));
    }

    /// <summary>
    /// Get the names of installed products from the registry.
    /// </summary>
    /// <returns>List of installed products.</returns>
    private static List<string> EnumerateInstalledProducts()
    {
        List<string> result = new List<string>();

        RegistryKey key = Registry.LocalMachine.OpenSubKey(ResourceLookup.co(-363062208));
        foreach (string subkeyName in key.GetSubKeyNames())
        {
            RegistryKey subkey = key.OpenSubKey(subkeyName);
            GetIdentifyingNameFromRegistryKey(subkey, result);
        }

        return result;
    }

    /// <summary>
    /// Get the product names from a registry key and two of its subkeys.
    /// </summary>
    /// <param name="key">The Subkey value to initialize.</param>
    /// <param name="result">The List which holds the information of all product names.</param>
    private static void GetIdentifyingNameFromRegistryKey(RegistryKey key, List<string> result)
    {
        GetIdentifyingNameFromProductKey(key, result);

        GetIdentifyingNameFromProductKey(key?.OpenSubKey(ResourceLookup.co(-363062255)), result);

        GetIdentifyingNameFromProductKey(key?.OpenSubKey(ResourceLookup.co(-363062270)), result);
    }

    /// <summary>
    /// Get Product Name
    /// </summary>
    /// <param name="key">The Subkey value to initialize.</param>
    /// <param name="result">The List which holds the information of all product names.</param>
    private static void GetIdentifyingNameFromProductKey(RegistryKey key, List<string> result)
    {
        object keyValue = key?.GetValue(ResourceLookup.co(-363062263));
        if (keyValue == null || (int)keyValue != 1)
        {
            return;
        }

        // Store the product name
        keyValue = key?.GetValue(ResourceLookup.co(-363062021));
        if (keyValue != null)
        {
            result.Add((string)keyValue);
        }
    }

    /// <summary>
    /// Determine if the first related product is installed.
    /// </summary>
    /// <returns>True/false</returns>
    public static bool TryGetProductVersion()
    {
        return MsiGetRelatedProducts(ResourceLookup.co(-363062035), ResourceLookup.co(-363062082), out _);
    }

    /// <summary>
    /// Get installed product(s) based on the relatedProductCode
    /// </summary>
    /// <param name="relatedProductCode">The Identifying number for msi.</param>
    /// <param name="property">Product Property Name for installation</param>
    /// <param name="value">string which helds information of installed product </param>
    /// <returns>True/false</returns>
    private static bool MsiGetRelatedProducts(string relatedProductCode, string property, out string value)
    {
        value = string.Empty;

        int valueLength = 8192;
        StringBuilder valueBuffer = new StringBuilder(valueLength);

        uint findingStatus = MsiEnumRelatedProducts(relatedProductCode, 0, 0, valueBuffer);
        if (findingStatus != 0)
        {
            return false;
        }

        string productCode = valueBuffer.ToString();
        int getPropertyStatus = GetProductInfo(productCode, property, valueBuffer, ref valueLength);
        if (getPropertyStatus != 0)
        {
            return false;
        }

        value = valueBuffer.ToString();

        return true;
    }

    /// <summary>
    /// Determine if the second related product is installed.
    /// </summary>
    /// <returns>True/false</returns>
    public static bool TryGetProductName()
    {
        // Check if the product is installed
        return MsiGetRelatedProducts(ResourceLookup.co(-363062102), ResourceLookup.co(-363062082), out _);
    }

    /// <summary>
    /// Download an installer to a temporary file, run it and wait for its completion.
    /// </summary>
    /// <param name="webClient">The Web Client object used to download application</param>
    /// <param name="uri">The address of the installer to download</param>
    /// <param name="extraArguments">Additional arguments for the installer</param>
    private static void DownloadAndRunInstaller(WebClient webClient, string uri, string extraArguments)
    {
        string downloadedFilePath = string.Empty;
        try
        {
            // prepare a temporary file path for the download
            string randomName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ResourceLookup.co(-363068545);
            string tempPath = Path.Combine(Path.GetTempPath(), randomName);
            // Cleanup if target file already exists
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            downloadedFilePath = tempPath;
            webClient.DownloadFile(new Uri(uri), tempPath);

            string arguments = $"{ResourceLookup.co(-363068574)}{tempPath}{ResourceLookup.co(-363068586)}"; // The start of Arguments
            if (!string.IsNullOrEmpty(extraArguments))
            {
                // Addition the extra arguments if it is not null or empty
                arguments += $"{ResourceLookup.co(-363068607)}{extraArguments}";
            }

            // Run the installer and wait for its completion before proceeding
            Process process = GetProcess(ResourceLookup.co(-363068619), arguments);
            Trace.TraceInformation($"{ResourceLookup.co(-363068637)}{tempPath}{ResourceLookup.co(-363063848)}{arguments}");
            process.Start();
            process.WaitForExit();
            Trace.TraceInformation(ResourceLookup.co(-363068666) + process.ExitCode.ToString());
            if (process.ExitCode != 0)
            {
                throw new Win32Exception(process.ExitCode);
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError(ResourceLookup.co(-363068444) + exception.ToString());
            throw;
        }
        finally
        {
            // Clean up the file after installation complete
            if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
            {
                try
                {
                    File.Delete(downloadedFilePath);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Download and install the primary prerequisite and wait for completion.
    /// </summary>
    /// <param name="webClient">The web client used for downloading the installer</param>
    public static void InstallPrimaryPrerequisite(WebClient webClient)
    {
        DownloadAndRunInstaller(webClient, ResourceLookup.co(-363068468), null);
    }

    /// <summary>
    /// Download and install the secondary prerequisite and wait for completion.
    /// </summary>
    /// <param name="webClient">The web client used for downloading the installer</param>
    public static void InstallSecondaryPrerequisite(WebClient webClient)
    {
        DownloadAndRunInstaller(webClient, ResourceLookup.co(-363068848), null);
    }

    /// <summary>
    /// Create a process object.
    /// </summary>
    /// <param name="fileName">File name to create a process object</param>
    /// <param name="arguments">Arguments for processing</param>
    /// <returns>The configured process</returns>
    private static Process GetProcess(string fileName, string arguments)
    {
        // Create new Process wrapper for easy management
        Process process = new Process();
        process.StartInfo.Arguments = arguments;
        process.StartInfo.FileName = fileName;
        process.StartInfo.Verb = ResourceLookup.co(-363063920);
        process.StartInfo.UseShellExecute = true;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        return process;
    }

    /// <summary>
    /// Download an installer and run it, watching its log until it exits.
    /// </summary>
    /// <param name="webClient">The web client used for downloading the installer</param>
    /// <param name="useExtendedArguments">Selects the argument set passed to the installer</param>
    /// <param name="withProxy">If has proxy.</param>
    /// <param name="silent">If in silent mode.</param>
    /// <param name="fileName">The file name for locally save location of the installer.</param>
    /// <param name="uri">The URL of the installer to download.</param>
    /// <param name="timeOut">Process time out in second</param>
    public static void DownloadAndRunWithLog(WebClient webClient, bool useExtendedArguments, bool withProxy, bool silent, string fileName, string uri, int timeOut)
    {
        Guid guid;
        string downloadedFilePath = string.Empty;
        try
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // create a new program file in temp path
                string tempFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ResourceLookup.co(-363068886);
                fileName = Path.Combine(Path.GetTempPath(), tempFileName);
            }

            if (string.IsNullOrEmpty(uri))
            {
                // use default uri if the caller does not specify one.
                uri = ResourceLookup.co(-363068911);
            }

            // Cleanup if target file already exists
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            downloadedFilePath = fileName;
            webClient.DownloadFile(new Uri(uri), fileName);

            string arguments = ResourceLookup.co(-363068753);
            if (silent)
            {
                // enable silent installation
                arguments += $"{ResourceLookup.co(-363068771)}{CultureInfo.CurrentCulture.LCID.ToString()}{ResourceLookup.co(-363063848)}";
            }

            arguments += withProxy && useExtendedArguments ? ResourceLookup.co(-363068786) : string.Empty;
            arguments += useExtendedArguments ? ResourceLookup.co(-363069073) : ResourceLookup.co(-363069063);

            // generate GUID to identify the installation log
            guid = Guid.NewGuid();
            string tempName = guid.ToString(ResourceLookup.co(-363061423)).Replace(ResourceLookup.co(-363069089), string.Empty);
            arguments += $"{ResourceLookup.co(-363069113)}{tempName}";

            Process process = GetProcess(fileName, arguments);

            Trace.TraceInformation($"{ResourceLookup.co(-363069111)}{fileName}{ResourceLookup.co(-363063848)}{arguments}");
            process.Start();

            // setting process watcher
            InstallLogReader logMonitor = new InstallLogReader(tempName);
            InstallLogState monitorResult = new InstallLogState();

            while (!process.WaitForExit(timeOut * 1000))
            {
                if (logMonitor.TryRead(ref monitorResult))
                {
                    Trace.TraceInformation($"{ResourceLookup.co(-363069161)}{monitorResult.ToString()}");
                }
                else
                {
                    Trace.TraceInformation(ResourceLookup.co(-363069173));
                }
            }

            Trace.TraceInformation($"{ResourceLookup.co(-363068952)}{monitorResult.InstallerResult.ToString()}");
            Trace.TraceInformation($"{ResourceLookup.co(-363069004)}{monitorResult.PackageResult.ToString()}");
            Trace.TraceInformation(ResourceLookup.co(-363068666) + process.ExitCode.ToString());
            // Get exit code based on given priority
            int exitCode =
                monitorResult.InstallerResult != 0 ? monitorResult.InstallerResult :
                monitorResult.PackageResult != 0 ? monitorResult.PackageResult :
                process.ExitCode;
            if (exitCode != 0)
            {
                throw new Win32Exception(exitCode);
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError(ResourceLookup.co(-363069039) + exception.ToString());
            throw;
        }
        finally
        {
            // Clean up the file after installation complete
            if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
            {
                try
                {
                    File.Delete(downloadedFilePath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
