/*
 * Base for one installer step. Each step subscribes to its manager's context on construction,
 * supplies its panel through GetPanel, and routes step changes and closing to StepManager; OnRun
 * and OnStop are left to each step.
 */
using System.Collections.Generic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    public abstract class StepAbstract : IContextListener
    {
        public StepManager StepManager { get; protected set; }

        public float StepProgress { get; set; }
        public string Id { get; set; } = string.Empty;

        public Queue<NavigationButton> NavigationButtons { get; protected set; }

        public StepAbstract(StepManager manager)
        {
            // manager must be non-null. Subscribing here means OnContextChanged receives context
            // changes from the moment the step is built.
            StepManager = manager;
            StepManager.Context.Subscribe(this);
            NavigationButtons = new Queue<NavigationButton>();
        }

        public abstract int OnRun();

        public abstract int OnStop();

        public abstract SyranexPanel GetPanel();

        public virtual void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Has an event-handler shape so it can be wired to a control's event; by default it just
        /// passes e.NextStep to StepManager.
        /// </summary>
        public virtual void OnChangeStep(object sender, ChangeStepEventArgs e)
        {
            StepManager.ChangeStep(e.NextStep);
        }

        public void OnClose(object sender, System.EventArgs e)
        {
            StepManager.CloseInstaller();
        }
    }
}
