/*
 * Calls a public static method named by the PATH input, feeding it the other node inputs matched
 * to parameters by name, and routes its result to the node outputs and an exit port. A method with
 * outputs returns NodeRunFunctionReturnType; a void method simply leaves through EXIT. Every
 * validation failure logs through IxvotraLogger.Critical and returns without calling doneCallback,
 * so the script branch ends there.
 */
using Elrolix.Models.SmartObjects;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace Elrolix.VisualScripting.Nodes
{
    /// <summary>
    /// Return value for methods called by NodeRunFunction. It holds output values keyed by name,
    /// matched to node output ports ignoring whitespace and case, and the name of the exit port to
    /// leave through.
    /// </summary>
    public struct NodeRunFunctionReturnType
    {
        public string ExitPort { get; }

        public IReadOnlyDictionary<string, Object> Outputs { get; }

        public NodeRunFunctionReturnType(
            IDictionary<string, Object> outputs,
            string exitPort = "Exit")
        {
            ExitPort = exitPort;
            // ToDictionary copies the pairs, so later changes to the caller's dictionary do not
            // reach Outputs; a null dictionary throws here.
            Outputs = outputs.ToDictionary(
                pair => pair.Key,
                pair => pair.Value);
        }
    }

    internal class NodeRunFunction : NodeLogicBase
    {
        private static string RemoveWhitespace(string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            // Get the function path first
            var path = nodeRun.GetStringInputByPortName(PATH);
            // A path made only of whitespace is rejected too, since Trim leaves it empty.
            if(path == null || path.Trim().Length == 0)
            {
                IxvotraLogger.Critical("RunFunction Node: The Path value is either null or empty.");
                return;
            }

            // Split the function path into the namespace and the method
            var parts = path.Split('.');
            // The last segment is the method and everything before it is a full type name.
            // Tools.Math.Add looks up type Tools.Math and method Add, and a path without a dot is
            // rejected.
            if (parts.Length <= 1)
            {
                IxvotraLogger.Critical($"RunFunction Node: The Path \'{path}\' is either in the wrong format, or is missing the namespace/method. Please make sure the format is: '<namespace>.<method>'");
                return;
            }

            // Join the namespace back together
            var namespaceString = string.Join(".", parts.Take(parts.Length - 1).ToArray());
            var methodString = parts[parts.Length - 1];

            // Get the type by namespace
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            MethodInfo methodInfo = null;
            foreach (Assembly assembly in assemblies)
            {
                // Same assembly filter as NodeCreateModel: assemblies whose names contain
                // UnityEngine, UnityEditor or "System." are not searched.
                if (!assembly.FullName.Contains("UnityEngine") &&
                    !assembly.FullName.Contains("UnityEditor") &&
                    !assembly.FullName.Contains("System."))
                    {
                        var type = assembly.GetType(namespaceString);
                        if (type == null)
                            continue;

                        // Only public static methods match. An assembly that has the type but not
                        // the method lets the search go on to the next assembly, and overloads
                        // sharing the name make GetMethod throw AmbiguousMatchException.
                        methodInfo = type.GetMethod(methodString, BindingFlags.Static | BindingFlags.Public);
                        if(methodInfo != null)
                            break;
                    }
            }

            // Check if method info is valid
            if (methodInfo == null)
            {
                IxvotraLogger.Critical($"RunFunction Node: Could not find the method \'{methodString}\' in namespace \'{namespaceString}\'. Make sure the method is public and static.");
                return;
            }
            else if(!typeof(NodeRunFunctionReturnType).IsAssignableFrom(methodInfo.ReturnType) &&
                    !typeof(void).IsAssignableFrom(methodInfo.ReturnType))
            {
                IxvotraLogger.Critical($"RunFunction Node: The return type of the given method has a type of \'{methodInfo.ReturnType}\', which does not match the type \'NodeRunFunctionReturnType\'");
                return;
            }
            
            // Get the current node
            var node = nodeRun.GetNode();

            // Get the node inputs, excluding the path input
            var nodeInputs = node.Input.Where(i => i.Name != PATH).ToArray();

            // Check if the node inputs length matches the method params length
            var parameters = methodInfo.GetParameters();
            // Every other input must map to a parameter, so the counts must be equal before any
            // matching happens.
            if(nodeInputs.Length != parameters.Length)
            {
                var parametersString = string.Join(", ", parameters.Select(p => p.Name));
                IxvotraLogger.Critical($"RunFunction Node: The node inputs length ({nodeInputs.Length}) does not match the method params length ({parameters.Length}). The method params are: {parametersString}");
                return;
            }

            // Gather the input params for the method
            var methodParams = new object[parameters.Length];
            // Each value is placed at the matched parameter's Position rather than in input order,
            // so node inputs may be listed in any order.
            for (int i = 0; i < methodParams.Length; i++)
            {
                // Get the node input and find the param in the method
                var nodeInput = nodeInputs[i];
                var nodeInputNameLowerNoWhitespace = RemoveWhitespace(nodeInput.Name).ToLower();
                // Names match ignoring whitespace and case, so input "Param 1" fills parameter
                // "param1".
                var parameter = parameters.FirstOrDefault(x => RemoveWhitespace(x.Name).ToLower() == nodeInputNameLowerNoWhitespace);
                
                // Check if the param was not found
                if(parameter == null)
                {
                    var parametersString = string.Join(", ", parameters.Select(p => p.Name));
                    IxvotraLogger.Critical($"RunFunction Node: The node input \'{nodeInput.Name}\' could not be found. Method params expected: {parametersString}\nMake sure each character in the method and node input names match. Whitespace and letter case do not need to match. For example, the node input \'Param 1\' will still match the method param \'param1\', but not \'param_1\'.");
                    return;
                }

                // Cast the type and set the param
                object value = nodeRun.GetInputByPortName(nodeInput.Name);
                // Primitive, decimal, DateTime and string parameters are converted from the raw
                // input with System.Convert, so an input "5" becomes 5 for an int parameter; a
                // conversion that fails throws. Any other parameter type receives the raw value
                // unchanged.
                switch (Type.GetTypeCode(parameter.ParameterType))
                {
                    case TypeCode.Byte: methodParams[parameter.Position] = Convert.ToByte(value); break;
                    case TypeCode.SByte: methodParams[parameter.Position] = Convert.ToSByte(value); break;
                    case TypeCode.UInt16: methodParams[parameter.Position] = Convert.ToUInt16(value); break;
                    case TypeCode.UInt32: methodParams[parameter.Position] = Convert.ToUInt32(value); break;
                    case TypeCode.UInt64: methodParams[parameter.Position] = Convert.ToUInt64(value); break;
                    case TypeCode.Int16: methodParams[parameter.Position] = Convert.ToInt16(value); break;
                    case TypeCode.Int32: methodParams[parameter.Position] = Convert.ToInt32(value); break;
                    case TypeCode.Int64: methodParams[parameter.Position] = Convert.ToInt64(value); break;
                    case TypeCode.Decimal: methodParams[parameter.Position] = Convert.ToDecimal(value); break;
                    case TypeCode.Double: methodParams[parameter.Position] = Convert.ToDouble(value); break;
                    case TypeCode.Single: methodParams[parameter.Position] = Convert.ToSingle(value); break;
                    case TypeCode.Boolean: methodParams[parameter.Position] = Convert.ToBoolean(value); break;
                    case TypeCode.Char: methodParams[parameter.Position] = Convert.ToChar(value); break;
                    case TypeCode.DateTime: methodParams[parameter.Position] = Convert.ToDateTime(value); break;
                    case TypeCode.String: methodParams[parameter.Position] = Convert.ToString(value); break;
                    default: methodParams[parameter.Position] = value; break;
                }
            }

            // Call the method
            var result = methodInfo.Invoke(null, methodParams);
            
            // Get the node outputs
            var nodeOutputs = node.Output;

            // Check if the result is null while the node outputs are not empty
            if (result == null && nodeOutputs.Length != 0)
            {
                IxvotraLogger.Critical($"RunFunction Node: The length of the resulting outputs from the method ({0}) does not match the node outputs length ({nodeOutputs.Length})");
                return;
            }
            else if(result == null)
            {
                // Get the exit port
                var exitPortName = EXIT;
                // A void method always leaves through the EXIT port, and a node without that port
                // logs and stops.
                var exitPort = node.GetPortExitByName(exitPortName);
                if (exitPort == null)
                {
                    IxvotraLogger.Critical($"RunFunction Node: Could not find the exit port \'{exitPortName}\'");
                    return;
                }

                // Invoke the portExit
                doneCallback?.Invoke(exitPort);
            }
            else
            {
                // Get the result
                var nodeRunFunctionReturnType = (NodeRunFunctionReturnType)result;
                var outputs = nodeRunFunctionReturnType.Outputs;

                // Check if the outputs count matches the node outputs count
                if (outputs.Count != nodeOutputs.Length)
                {
                    IxvotraLogger.Critical($"RunFunction Node: The length of the resulting outputs from the method ({outputs.Count}) does not match the node outputs length ({nodeOutputs.Length})");
                    return;
                }

                // Pass the outputs to the node outputs
                foreach (KeyValuePair<string, Object> output in outputs)
                {

                    // Get the output name in lower case
                    var outputName = output.Key;
                    var outputNameLowerNoWhitespace = RemoveWhitespace(outputName).ToLower();

                    // Find the matching output port
                    var outputPort = nodeOutputs.FirstOrDefault(n => RemoveWhitespace(n.Name).ToLower() == outputNameLowerNoWhitespace);
                    if (outputPort == null)
                    {
                        var nodeOutputsString = string.Join(", ", nodeOutputs.Select(n => n.Name));
                        IxvotraLogger.Critical($"RunFunction Node: The method output \'{outputName}\' could not be found. Node outputs expected: {nodeOutputsString}\nMake sure each character in the method and node output names match. Whitespace and letter case do not need to match. For example, the node output \'Param 1\' will still match the method param \'param1\', but not \'param_1\'.");
                        return;
                    }

                    // Pass the output
                    nodeRun.SetPortOutValue(outputPort.Name, output.Value);
                }

                // Pass the exit port
                var exitPort = node.GetPortExitByName(nodeRunFunctionReturnType.ExitPort);
                if (exitPort == null)
                {
                    IxvotraLogger.Critical($"RunFunction Node: Could not find the exit port \'{nodeRunFunctionReturnType.ExitPort}\'");
                    return;
                }

                // Invoke the portExit
                doneCallback?.Invoke(exitPort);
            }
        }
    }
}
