/*
 * Builds step objects from an XML flow file. The constructor loads the document and selects the
 * Step elements under Wizard/Flow. CreateNewStepById finds a Step by its Id and passes it to
 * CreateNewStepByNode, which instantiates the class named by its Type element. While building, it
 * copies the Step's Context children into the shared StepManager.Context and hooks each Nav
 * button's Click to actions made by ActionFactory. Without a Wizard root or a Flow child, XmlSteps
 * stays empty and every lookup returns null.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    /// <summary>
    /// This class reads the xml describing a flow of steps and handles dynamically constructing StepAbstracts from it
    /// </summary>
    public class StepFactory
    {
        public XDocument Document { get; }

        /// <summary>
        /// Descendants is a deferred query, so each enumeration walks the loaded document again and
        /// also picks up Step elements nested at any depth under Flow.
        /// </summary>
        public System.Collections.Generic.IEnumerable<XElement> XmlSteps { get; protected set; } = new System.Collections.Generic.List<XElement>();

        private ILogger mLogger;

        private ActionFactory mActionFactory;

        public StepFactory(string filename, ILogger logger)
        {
            Document = XDocument.Load(filename);
            
            var wizard = Document.Element("Wizard");
            if (wizard != null && wizard.Element("Flow") != null)
                XmlSteps = wizard.Element("Flow").Descendants("Step");

            mLogger = logger;
            mActionFactory = new ActionFactory();
        }

        /// <summary>
        /// Finds a step in the XML that corresponds to the given Id and returns the node
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public XElement FindStepNodeById(string Id)
        {
            // Returns the first Step in document order whose Id attribute equals the argument
            // exactly (ordinal, case-sensitive); each Step is expected to have an Id attribute.
            foreach(XElement elem in XmlSteps)
            {
                if (elem.Attribute("Id").Value == Id)
                    return elem;
            }

            // If we didn't find it, crap
            return null;
        }

        /// <summary>
        /// Creates a new step corresponding to the given Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StepAbstract CreateNewStepById(string id)
        {
            var node = FindStepNodeById(id);
            if (node != null)
                return CreateNewStepByNode(node);

            return null;
        }

        public StepAbstract CreateNewStepByNode(XElement node)
        {
            // Determine the type of step
            string stepType = node.Element("Type").Value;
            // The class name is built from the Type text: Type "ConnectUSB" resolves to the
            // ConnectUSBStep class in the StepTypes namespace, and an unknown name gives null.
            Type type = Type.GetType("WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes." + stepType + "Step");
            if (type == null)
                throw new Exception("Invalid Step Type");

            // The chosen class needs a public constructor taking the StepManager, as each shown
            // step type has.
            StepAbstract stepInstance = Activator.CreateInstance(type, CustomBootstrapperApplication.Manager) as StepAbstract;
            stepInstance.Id = node.Attribute("Id").Value;
            string progressValue = node.Element("Progress") != null ? node.Element("Progress").Value : "0.0";
            // Parsed with the invariant culture, so "0.5" means one half on any system locale; a
            // missing Progress element gives 0.
            stepInstance.StepProgress = Convert.ToSingle(progressValue, System.Globalization.CultureInfo.InvariantCulture);
            var stepContext = node.Element("Context");
            // Each child becomes a context entry keyed by its local element name, so
            // <SelectedDriver>X</SelectedDriver> sets SelectedDriver to X; this happens while the
            // step is built, before its panel exists or it runs.
            if (stepContext != null)
                foreach (var element in stepContext.Elements())
                    StepManager.Context[element.Name.LocalName] = element.Value;
            var navbar = node.Element("NavigationBar");
            if (navbar != null)
                foreach (var navButtonNode in navbar.Elements("Nav"))
                {
                    NavigationButton button = NavigationButton.CreateFromXml(navButtonNode);

                    foreach (var actionNode in navButtonNode.Elements("Action"))
                    {
                        var action = mActionFactory.CreateFromXml(actionNode);
                        // Each Action child adds its own handler, so one click runs all of that
                        // button's actions in the order they appear.
                        button.Click += (object s, EventArgs e) => { action.Execute(); };
                    }

                    // Buttons are queued in document order; StepManager later dequeues them onto
                    // the panel in that order.
                    stepInstance.NavigationButtons.Enqueue(button);
                }
            return stepInstance;
        }
    }
}
