/*
 * Builds the step registry from XML: the string overload parses text into an XmlDocument, and the
 * document overload registers an XmlWizardStep for each direct step child of the first wizard
 * element. LastError keeps the latest failure message and is not cleared on success.
 */
using com.SyriNia.Wizard.Basic;
using System;
using System.Xml;

namespace com.SyriNia.Wizard.Xml
{
    public class XmlWizardModel : BasicWizardModel
    {
        public string LastError { get; private set; }

        public bool InitFromXml(string modelData)
        {
            bool result = false;

            // A null or empty string returns false without setting LastError.
            if (!String.IsNullOrEmpty(modelData))
            {
                XmlDocument document = new XmlDocument();
                // Parse errors and exceptions from reading steps, such as a missing id attribute,
                // are caught here into LastError; the XmlDocument overload lets them propagate.
                try
                {
                    document.LoadXml(modelData);
                    result = InitFromXml(document);
                }
                catch (Exception e)
                {
                    LastError = e.Message;
                    result = false;
                }
            }
            return result;
        }

        public bool InitFromXml(XmlDocument model)
        {
            bool result = false;

            if (model != null)
            {
                XmlNodeList wizardNodes = model.GetElementsByTagName("wizard");

                if (wizardNodes != null && wizardNodes.Count > 0)
                {
                    result = true;

                    // Only the first wizard element, found at any depth, is read; children not
                    // named step, including comments and text, are skipped.
                    foreach (XmlNode stepElement in wizardNodes.Item(0).ChildNodes)
                    {
                        if (stepElement.Name == "step")
                        {
                            XmlWizardStep xmlWizardStep = new XmlWizardStep();
                            if (xmlWizardStep.InitFromXml(stepElement))
                            {
                                // Two step elements with id "a" leave only the later one
                                // registered.
                                RegisterStep(xmlWizardStep);
                            }
                            else
                            {
                                LastError = "Failed to init step!";
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    LastError = "Failed to find root node!";
                }
            }
            return result;
        }
    }
}
