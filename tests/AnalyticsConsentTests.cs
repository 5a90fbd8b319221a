/*
 * Checks that declining analytics consent keeps events in a local log. A statistic is logged under
 * a model name unique to this run, consent is declined, and then the shared client id file and
 * that model's InstallLog.txt are read. The finally block puts the machine back as it was: it
 * removes the model's folder and restores the client id file, or deletes it if none existed
 * before.
 */
using System;
using System.IO;
using WindowsServices;
using WindowsSyranexInstaller.src.com.SyriNia.Analytics;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    public class AnalyticsConsentTests
    {
        [Fact]
        public void DeclineKeepsLoggedEventsLocal()
        {
            // The client id file is shared by every run on this machine: keep what was there.
            string guidFile = Path.Combine(AnalyticsProxy.GetNextGenProgramDataPath(), AnalyticsProxy.GuidFileName);
            // A null here records that no client id file existed, so the cleanup knows to delete
            // the file rather than rewrite it.
            string saved = File.Exists(guidFile) ? File.ReadAllText(guidFile) : null;
            // A fresh model name gives this run its own log folder, so lines left by other runs
            // cannot satisfy the Contains checks, and the whole folder can be deleted afterwards.
            string model = "ConsentTest" + Guid.NewGuid().ToString("N");
            string log = Path.Combine(AnalyticsProxy.GetNextGenProgramDataPath(), model, "InstallLog.txt");
            try
            {
                var analytics = new InstallerAnalytics();
                analytics.SetPrinterModel(model);
                Assert.True(analytics.SendStatistic("LanguageUsed", "en"));

                analytics.SaveCaptureDataStatus(CaptureDataOptions.Declined);

                // The second line (index 1) of the client id file holds the consent status.
                Assert.Equal("Declined", File.ReadAllLines(guidFile)[1]);
                Assert.Contains("EventName:\tLanguageUsed\tValue:\ten", File.ReadAllText(log));
                Assert.Contains("SyranexMayContactMe", File.ReadAllText(log));
            }
            finally
            {
                if (Directory.Exists(Path.GetDirectoryName(log)))
                    Directory.Delete(Path.GetDirectoryName(log), true);
                if (saved == null)
                    File.Delete(guidFile);
                else
                    File.WriteAllText(guidFile, saved);
            }
        }
    }
}
