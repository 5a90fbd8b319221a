/*
 * Base class for actions that are built from an XML element and carry out their work in Execute.
 */
using System.Xml.Linq;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    abstract class ActionAbstract
    {
        public abstract void Execute();

        public ActionAbstract(XElement element)
        {

        }
    }
}
