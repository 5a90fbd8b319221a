/*
 * Turns an XML action element into an action object by mapping its Type attribute to a class in
 * the actions namespace.
 */
using System;
using System.Xml.Linq;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    class ActionFactory
    {
        public ActionFactory()
        {

        }

        public ActionAbstract CreateFromXml(XElement element)
        {
            // A missing Type attribute is not an error: the method returns null instead.
            var typeName = element.Attribute("Type") != null ? element.Attribute("Type").Value : null;
            if (typeName != null)
            {
                // For example, Type="Close" resolves to CloseAction in this namespace, which must
                // have a constructor taking an XElement for CreateInstance to succeed.
                Type type = Type.GetType($"{typeof(ActionAbstract).Namespace}.{typeName}Action");
                if (type == null)
                {
                    throw new Exception("Invalid Step Type");
                }
                return Activator.CreateInstance(type, element) as ActionAbstract;
            }
            return null;
        }
    }
}
