/*
 * Builds a model object whose type is named by the TEMPLATE input, found by scanning loaded
 * assemblies. It gives the object a new Guid as IxvotraId and fills each instance field from the
 * input port named after that field. The object is stored on the node run under a fresh Guid, and
 * that Guid, not the object, goes out on RESULT for later nodes to resolve.
 */
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using System;
using System.Linq;
using System.Reflection;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeCreateModel : NodeLogicBase
    {
        private static string RemoveWhitespace(string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var template = nodeRun.GetStringInputByPortName(TEMPLATE);
            if(string.IsNullOrEmpty(template))
            {
                IxvotraLogger.Critical("NodeCreateModel Node: The Template value is either null or empty.");
                // Returning without calling doneCallback ends this branch of the script here; the
                // same happens when no type is found.
                return;
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type type = null;
            foreach (Assembly assembly in assemblies)
            {
                // Assemblies whose full name contains UnityEngine, UnityEditor or "System." are
                // skipped, and the first remaining one that knows the name wins.
                if (!assembly.FullName.Contains("UnityEngine") &&
                    !assembly.FullName.Contains("UnityEditor") &&
                    !assembly.FullName.Contains("System."))
                    {
                        type = assembly.GetType(template);
                        if (type != null)
                            break;
                        
                        // A bare class name is also tried under the Elrolix.Models namespace, so
                        // "Foo" finds Elrolix.Models.Foo.
                        type = assembly.GetType("Elrolix.Models." + template);
                        if (type != null)
                            break;
                    }
            }
            
            if (type == null)
            {
                IxvotraLogger.Critical($"NodeCreateModel Node: cant find template {template}");
                return;
            }
            
            // With these flags GetFields returns the type's public and private instance fields,
            // but not private fields declared on base classes.
            FieldInfo[] fields = type.GetFields(
                BindingFlags.Instance |
                BindingFlags.NonPublic |
                BindingFlags.Public);
            var result = Activator.CreateInstance(type,
                BindingFlags.Instance |
                BindingFlags.NonPublic |
                BindingFlags.Public, null,
                new object[] { }, null);
            // The template type needs a parameterless constructor, which may be non-public, and
            // must derive from BaseModel or this cast throws.
            var model = (BaseModel)result;
            model.IxvotraId = Guid.NewGuid().ToString();
            foreach (FieldInfo info in fields)
            {
                var fullVariableName = info.Name;
                // The port name is the field name with its first letter upper-cased, so field
                // amount reads port Amount.
                var variableName = fullVariableName[0].ToString().ToUpper() + fullVariableName.Substring(1);
                // A name containing IxvotraId loses that many leading characters, so
                // "IxvotraIdRef" maps to port "Ref".
                if (variableName.Contains("IxvotraId"))
                    variableName = variableName.Substring("IxvotraId".Length);

                var value = Utils.GetCastedValue(nodeRun, info.FieldType, variableName);
                model.SetField(fullVariableName, value);
            }

            var tmpGuid = Guid.NewGuid().ToString();
            nodeRun.SetObject(RESULT, tmpGuid, result);
            nodeRun.SetPortOutValue(RESULT, tmpGuid);

            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
