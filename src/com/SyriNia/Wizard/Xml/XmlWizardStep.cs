/*
 * Fills StepId and StepType from a node's id and type attributes, returning false only for a null
 * node.
 */
using com.SyriNia.Wizard.Basic;
using System.Xml;

namespace com.SyriNia.Wizard.Xml
{
    public class XmlWizardStep : BasicWizardStep
    {
        public XmlWizardStep() : base()
        {

        }

        public bool InitFromXml(XmlNode stepElement)
        {
            if (stepElement != null)
            {
                // A missing attribute makes the indexer return null, so reading Value throws.
                StepId = stepElement.Attributes["id"].Value;
                StepType = stepElement.Attributes["type"].Value;
                return true;
            }
            return false;
        }
    }
}
