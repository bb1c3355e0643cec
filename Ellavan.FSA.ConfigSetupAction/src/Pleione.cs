/*
 * During an installer upgrade from a major version below 8, reads each managed object's
 * configuration, moves plain DACL reporting over to share-level reporting, and writes the
 * collector settings back, logging every step to the installer session.
 */
using System;

namespace Ellavan.FSA.ConfigSetupAction {
   public class Pleione {
      public static void Upgrade(Microsoft.Deployment.WindowsInstaller.Session session, string fromVersion) {
         session.Log("Applying upgrade logic for version: {0}", fromVersion);
         // A fromVersion that Version cannot parse throws here, before any object is changed.
         Version ver = new Version(fromVersion);
         // Only the major number decides: "8.0" returns at once, "7.5" is migrated.
         if (ver.Major >= 8)
         {
            session.Log("No actions needed");
            return;
         }

         var loader = new FSCRLib.ConfServer.CollectorConfigLoader();
         foreach (var guid in loader.EnumerateFsaManagedObjects()) {
            session.Log("Processing managed object: {0}", guid);
            var conf = loader.ReadFromCs(guid);
            session.Log("DaclReporting: {0}, DaclWithShareLevelReporting: {1} ", conf.DaclReporting, conf.DaclWithShareLevelReporting);
            // For example, true/false becomes false/true, and false/true becomes false/false.
            if (conf.DaclReporting) {
               conf.DaclReporting = false;
               conf.DaclWithShareLevelReporting = true;
            } else {
               conf.DaclWithShareLevelReporting = false;
            }
            // Only the CollectorSettings section is written back.
            loader.WriteConfToCs(
                  guid,
                  conf,
                  FSCRLib.ConfServer.CollectorConfigLoader.ConfSection.CollectorSettings);
            session.Log("Managed object {0} processed successfully", guid);
         }
      }

   }
}
