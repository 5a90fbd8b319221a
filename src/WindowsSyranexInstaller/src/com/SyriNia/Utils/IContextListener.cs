using System;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    /**
     * A Context listener subjects itself to be notified when a context changes its status
     */
    public interface IContextListener
    {
        void OnContextChanged(object sender, ContextChangedEventArgs e);

        void OnChangeStep(object sender, ChangeStepEventArgs e);

        /// <summary>
        /// Takes plain EventArgs, so only the sender identifies what closed.
        /// </summary>
        void OnClose(object sender, EventArgs e);
    }
}
