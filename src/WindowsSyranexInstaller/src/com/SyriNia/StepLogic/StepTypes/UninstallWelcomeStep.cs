/*
 * The first step of an uninstall, which shows a welcome panel and reacts to language changes in
 * the shared context. When the SelectedLanguage key changes, it switches the resource and UI
 * culture, reports the chosen language to analytics, and asks the manager to refresh the current
 * step so the text is shown in the new language. OnRun and OnStop do nothing and return 0.
 */
using System;
using System.Globalization;
using System.Threading;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class UninstallWelcomeStep : StepAbstract
    {
        public UninstallWelcomeStep(StepManager manager) : base(manager)
        { }

        public override SyranexPanel GetPanel()
        {
            return new UninstallWelcomePanel(
                StepManager.Context,
                this.StepManager.Logger);
        }

        public override int OnRun()
        {
            return 0;
        }

        public override int OnStop()
        {
            return 0;
        }

        private void ChangeLanguage(string newLanguage)
        {
            // The culture lookup sits outside the try block, so any exception it raises reaches
            // the caller.
            CultureInfo culture = LanguageHelper.GetCultureInfo(newLanguage);
            // A failure while applying the culture is ignored, and the previous culture stays in
            // effect.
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
            // The base handler runs first, before any language-specific handling.
            base.OnContextChanged(sender, e);

            // Changes to every other key are left to the base handler alone.
            if (e.KeyChanged == "SelectedLanguage")
            {
                ChangeLanguage(e.NewValue);
                // The new language value is sent to analytics as it was stored in the context.
                CustomBootstrapperApplication.Analytics.SendStatistic("LanguageUsed", e.NewValue);
                // Refresh the step so that the visible text change but the panel isn't recreated (which would discard the selected language value in the comboBox)
                CustomBootstrapperApplication.Manager.RefreshStep();
            }
        }
    }
}
