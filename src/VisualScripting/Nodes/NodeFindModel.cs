/*
 * Finds the first model of a template whose value at a given path equals the VALUE input and
 * writes it to RESULT. When the template lookup returns null, RESULT is left untouched and the
 * flow still continues through base.Run.
 */
using System;
using Elrolix.Models;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeFindModel : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var models = DataManager.GetModelsByTemplate(nodeRun.GetStringInputByPortName(TEMPLATE));
            if (models != null)
            {
                var path = nodeRun.GetStringInputByPortName(PATH);
                var value = nodeRun.GetInputByPortName(VALUE);
                var result = GetModelWithParam(models, path, value);
                nodeRun.SetPortOutValue(RESULT, result);
            }
            
            base.Run(portEnter, nodeRun, doneCallback);
        }

        private object GetModelWithParam(BaseModel[] models, string path, object paramValue)
        {
            foreach (var model in models)
            {
                var modelParamValue = Utils.GetObjectParam(model, path);
                if (modelParamValue != null)
                {
                    // Linked models are compared by IxvotraId.
                    if (modelParamValue is BaseModel modelModel)
                    {
                        modelParamValue = modelModel.IxvotraId;
                    }
                    else
                    {
                        // Numbers of any numeric type are compared as decimals, so an int 3 on the
                        // model matches a long 3 input, which plain Equals would reject.
                        var typeCode = Type.GetTypeCode(modelParamValue.GetType());
                        switch (typeCode)
                        {
                            case TypeCode.SByte:
                            case TypeCode.Byte:
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                            case TypeCode.UInt16:
                            case TypeCode.UInt32:
                            case TypeCode.UInt64:
                            case TypeCode.Single:
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                // paramValue stays converted for the remaining models; converting
                                // a decimal again keeps its value.
                                paramValue = Convert.ToDecimal(paramValue);
                                modelParamValue = Convert.ToDecimal(modelParamValue);
                                break;
                        }
                    }
                }

                // A null model value is compared unchanged, so it matches only a null VALUE; when
                // no model matches, null is returned.
                if (Equals(paramValue, modelParamValue)) return model;
            }

            return null;
        }
    }
}
