/*
 * The installer's welcome step. When run, it reports to analytics whether the current user's
 * domain matches a fixed domain name. It also handles language changes the same way the uninstall
 * welcome step does: it switches the resource and UI culture, sends the chosen language to
 * analytics, and refreshes the current step.
 */
using System;
using System.Globalization;
using System.Threading;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class WelcomeStep : StepAbstract
    {
        public WelcomeStep(StepManager manager) : base(manager)
        { }

        public override SyranexPanel GetPanel()
        {
            return new WelcomePanel(
                StepManager.Context,
                this.StepManager.Logger);
        }

        public override int OnRun()
        {
            // Starting from an empty string means that a failed lookup is reported as not being in
            // the domain.
            string userDomain = string.Empty;
            bool inSyranexDomain;
            try
            {
                // Reading the domain name can throw; the error is logged at debug level and OnRun
                // carries on.
                userDomain = Environment.UserDomainName;
            }
            catch (Exception ex)
            {
                CustomBootstrapperApplication.logger.Log(LogLevel.Debug, "Error getting domain name: " + ex.Message);
            }
            // The comparison ignores case, so "corpdomain" matches; the empty fallback never does.
            inSyranexDomain = String.Equals(userDomain, "CORPDOMAIN", StringComparison.InvariantCultureIgnoreCase);
            // The result is sent as a boolean, and OnRun returns 0 whatever it is.
            CustomBootstrapperApplication.Analytics.SendStatistic("SyranexDomain", inSyranexDomain);
            return 0;
        }

        public override int OnStop()
        {
            return 0;
        }

        private void ChangeLanguage(string newLanguage)
        {
            // If the culture lookup throws, the exception is not caught here.
            CultureInfo culture = LanguageHelper.GetCultureInfo(newLanguage);
            // If setting the culture fails, the error is ignored and the previous culture is kept.
            try
            {
                Resources.Culture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception)
            {
            }
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // The base handler runs before the language handling.
            base.OnContextChanged(sender, e);

            // Only the SelectedLanguage key triggers a culture switch and a refresh.
            if (e.KeyChanged == "SelectedLanguage")
            {
                ChangeLanguage(e.NewValue);
                CustomBootstrapperApplication.Analytics.SendStatistic("LanguageUsed", e.NewValue);
                // Refresh the step so that the visible text change but the panel isn't recreated (which would discard the selected language value in the comboBox)
                CustomBootstrapperApplication.Manager.RefreshStep();
            }
        }
    }
}
