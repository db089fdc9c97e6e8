/*
 * Builds one shared logic object per node type and hands it out by type. Init fills the table on
 * its first call and returns at once afterwards; GetNode then returns the instance for a type, or
 * null for a type with no entry. Each type maps to a single object, so every run of that type goes
 * through the same instance. Any per-run state inside these objects therefore has to be keyed by
 * run, as NodeLogicBase's cache and NodeCustom's static map are.
 */
using System;
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    /// <summary>
    /// Static, so once built, one table serves every script in the process.
    /// </summary>
    static class NodesManager
    {
        /// <summary>
        /// Null until Init runs; both the early return in Init and the lookup in GetNode depend on
        /// that. Entries are never replaced after the first build.
        /// </summary>
        static Dictionary<NodeType, NodeLogicBase> allNodes;

        /// <summary>
        /// Only the first call builds the table. Repeat calls keep the existing instances and any
        /// per-run state they hold, rather than creating fresh ones.
        /// </summary>
        public static void Init()
        {
            if (allNodes != null)
                return;

            // Each NodeType key may appear only once, because the collection initializer calls Add
            // and a repeated key throws ArgumentException during Init. Several types share one
            // logic class, each through its own instance: ConditionSwitch and
            // ConditionSwitchString both use NodeConditionSwitch, all five SetProfile types use
            // NodeSetProfileValue, and the long increment and decrement types reuse the number
            // variable nodes. A new node type needs a line here, or GetNode returns null for it.
            allNodes = new Dictionary<NodeType, NodeLogicBase>
            {
                {NodeType.Custom, new NodeCustom()},
                {NodeType.NumberCompareGreater, new NodeNumberCompareGreater()},
                {NodeType.NumberCompareLower, new NodeNumberCompareLower()},
                {NodeType.NumberCompareGreaterOrEqual, new NodeNumberCompareGreaterOrEqual()},
                {NodeType.NumberCompareLowerOrEqual, new NodeNumberCompareLowerOrEqual()},
                {NodeType.NumberCompareEqual, new NodeNumberCompareEqual()},
                {NodeType.NumberCompareNotEqual, new NodeNumberCompareNotEqual()},
                {NodeType.NumberClamp, new NodeNumberClamp()},
                {NodeType.NumberIsInRangeInclusive, new NodeNumberIsInRangeInclusive()},
                {NodeType.NumberIsInRangeExclusive, new NodeNumberIsInRangeExclusive()},
                {NodeType.ConditionAnd, new NodeConditionAnd()},
                {NodeType.ConditionOr, new NodeConditionOr()},
                {NodeType.ConditionIf, new NodeConditionIf()},
                {NodeType.ConditionSwitch, new NodeConditionSwitch()},
                {NodeType.ModelCompareEqual, new NodeModelCompareEqual()},
                {NodeType.FieldNumberWaitGreater, new NodeFieldNumberWaitGreater()},
                {NodeType.FieldNumberWaitLower, new NodeFieldNumberWaitLower()},
                {NodeType.FieldNumberWaitGreaterOrEqual, new NodeFieldNumberWaitGreaterOrEqual()},
                {NodeType.FieldNumberWaitLowerOrEqual, new NodeFieldNumberWaitLowerOrEqual()},
                {NodeType.FieldNumberWaitEqual, new NodeFieldNumberWaitEqual()},
                {NodeType.FieldNumberWaitNotEqual, new NodeFieldNumberWaitNotEqual()},
                {NodeType.ConditionSwitchString, new NodeConditionSwitch()},
                {NodeType.StringToNumber, new NodeStringToNumber()},
                {NodeType.ConditionNot, new NodeConditionNot()},
                {NodeType.StringCompareEqual, new NodeStringCompareEqual()},
                {NodeType.StringCompareIncludes, new NodeStringCompareIncludes()},
                {NodeType.StringCompareStartsWith, new NodeStringCompareStartsWith()},
                {NodeType.StringCompareEndsWith, new NodeStringCompareEndsWith()},
                {NodeType.ABTest, new NodeABTest()},
                {NodeType.FieldStringWaitEqual, new NodeFieldStringWaitEqual()},
                {NodeType.FieldStringWaitNotEqual, new NodeFieldStringWaitNotEqual()},
                {NodeType.FieldBoolWaitEqual, new NodeFieldBoolWaitEqual()},
                {NodeType.SegmentationSwitch, new NodeSegmentationSwitch()},
                {NodeType.NumberMRound, new NodeMRound()},
                {NodeType.StringIsNullOrEmpty, new NodeStringIsNullOrEmpty()},
                {NodeType.RandomInt, new NodeRandomInt()},
                {NodeType.RandomFloat, new NodeRandomFloat()},
                {NodeType.OnFieldСhanged, new NodeOnFieldChanged()},
                {NodeType.ConditionRepeat, new NodeConditionRepeat()},

                {NodeType.ListCreate, new NodeCreateList()},
                {NodeType.ListAddItem, new NodeAddListItem()},
                {NodeType.ListRemoveItem, new NodeRemoveListItem()},
                {NodeType.ListClear, new NodeClearList()},
                {NodeType.ListGetSize, new NodeGetListSize()},
                {NodeType.ListForEach, new NodeForEach()},
                {NodeType.ListGetFirstItem, new NodeGetListFirstItem()},
                {NodeType.ListGetLastItem, new NodeGetListLastItem()},
                {NodeType.ListGetItemAtIndex, new NodeGetListItemAtIndex()},
                {NodeType.ListContains, new NodeListContains()},
                {NodeType.ListGetRandomItem, new NodeGetRandomItem()},
                {NodeType.InventoryGetItemCount, new NodeGetInventoryItemCount()},
                {NodeType.InventoryAddItems, new NodeAddInventoryItem()},
                {NodeType.InventoryRemoveItems, new NodeRemoveInventoryItem()},
                {NodeType.OnInventoryItemCountChanged, new NodeOnInventoryItemCountChanged()},
                {NodeType.WaitInventoryItemCountGreater, new NodeWaitInventoryItemCountGreater()},
                {NodeType.WaitInventoryItemCountLower, new NodeWaitInventoryItemCountLower()},
                {NodeType.WaitInventoryItemCountGreaterOrEqual, new NodeWaitInventoryItemCountGreaterOrEqual()},
                {NodeType.WaitInventoryItemCountLowerOrEqual, new NodeWaitInventoryItemCountLowerOrEqual()},
                {NodeType.WaitInventoryItemCountEqual, new NodeWaitInventoryItemCountEqual()},
                {NodeType.WaitInventoryItemCountNotEqual, new NodeWaitInventoryItemCountNotEqual()},
                {NodeType.GetProfileValue, new NodeGetProfileValue()},
                {NodeType.GetPlayTime, new NodeGetPlayTime()},
                {NodeType.GetTimeSinceInstall, new NodeGetTimeSinceInstall()},
                {NodeType.GetModelParam, new NodeGetModelParam()},
                {NodeType.GetModel, new NodeGetModel()},
                {NodeType.WasDocumentPurchased, new NodeWasDocumentPurchased()},
                {NodeType.FindModel, new NodeFindModel()},
                {NodeType.CreateModel, new NodeCreateModel()},
                {NodeType.WasProductPurchased, new NodeWasProductPurchased()},
                {NodeType.GetTotalSpend, new NodeGetTotalSpend()},
                {NodeType.GetLastPurchaseTime, new NodeGetLastPurchaseTime()},
                {NodeType.GetMaxPay, new NodeGetMaxPay()},
                {NodeType.GetTimeNow, new NodeGetTimeNow()},
                {NodeType.OnTimePassed, new EventNodeOnTimePassed()},
                {NodeType.OnPlayTimePassed, new EventNodeOnPlayTimePassed()},
                {NodeType.WaitForOfferPurchase, new NodeWaitForOfferPurchase()},
                {NodeType.WaitDocumentPurchased, new NodeWaitDocumentPurchased()},
                {NodeType.WaitTimeSinceLastPurchase, new NodeWaitTimeSinceLastPurchase()},
                {NodeType.WaitHardPurchase, new NodeWaitHardPurchase()},
                {NodeType.WaitSoftPurchase, new NodeWaitSoftPurchase()},
                {NodeType.SetProfileValue, new NodeSetProfileValue()},
                {NodeType.SetProfileNumberValue, new NodeSetProfileValue()},
                {NodeType.SetProfileStringValue, new NodeSetProfileValue()},
                {NodeType.SetProfileBooleanValue, new NodeSetProfileValue()},
                {NodeType.SetProfileLongValue, new NodeSetProfileValue()},
                {NodeType.ActivateOffer, new NodeActivateOffer()},
                {NodeType.DeactivateOffer, new NodeDeactivateOffer()},
                {NodeType.ResetScript, new NodeResetScript()},
                {NodeType.Parallel, new NodeParallel()},
                {NodeType.CallsCounter, new NodeCallsCounter()},
                {NodeType.ActivateMultiplier, new NodeActivateMultiplier()},
                {NodeType.ResetMultiplier, new NodeResetMultiplier()},
                {NodeType.OnScriptWillExit, new NodeOnScriptWillExit()},
                {NodeType.Empty, new NodeEmpty()},
                {NodeType.ActivateOfferGroup, new NodeActivateOfferGroup()},
                {NodeType.DeactivateOfferGroup, new NodeDeactivateOfferGroup()},
                {NodeType.RunFunction, new NodeRunFunction()},
                {NodeType.Limit, new NodeLimit()},
                {NodeType.StopGameEvent, new NodeStopGameEvent()},
                {NodeType.Log, new NodeLog()},
                // Variables
                {NodeType.GetNumberVariable, new NodeGetNumberVariable()},
                {NodeType.SetNumberVariable, new NodeSetNumberVariable()},
                {NodeType.GetStringVariable, new NodeGetStringVariable()},
                {NodeType.SetStringVariable, new NodeSetStringVariable()},
                {NodeType.GetObjectVariable, new NodeGetObjectVariable()},
                {NodeType.SetObjectVariable, new NodeSetObjectVariable()},
                {NodeType.GetBaseModelVariable, new NodeGetBaseModelVariable()},
                {NodeType.SetBaseModelVariable, new NodeSetBaseModelVariable()},
                {NodeType.GetBooleanVariable, new NodeGetBooleanVariable()},
                {NodeType.SetBooleanVariable, new NodeSetBooleanVariable()},
                {NodeType.GetLongVariable, new NodeGetLongVariable()},
                {NodeType.SetLongVariable, new NodeSetLongVariable()},
                {NodeType.IncrementNumberVariable, new NodeIncrementNumberVariable()},
                {NodeType.DecrementNumberVariable, new NodeDecrementNumberVariable()},
                {NodeType.IncrementLongVariable, new NodeIncrementNumberVariable()},
                {NodeType.DecrementLongVariable, new NodeDecrementNumberVariable()},
                // Math
                { NodeType.NumberAdd, new NodeNumberAdd() },
                { NodeType.NumberSubtract, new NodeNumberSubtract() },
                { NodeType.NumberMultiply, new NodeNumberMultiply() },
                { NodeType.NumberDivide, new NodeNumberDivide() },
                { NodeType.NumberPower, new NodeNumberPower() },
                { NodeType.NumberModulo, new NodeNumberModulo() },
                { NodeType.NumberDivideFloor, new NodeNumberDivideAndFloor() },
                // Strings
                { NodeType.StringConcat, new NodeStringConcat() },
            };
        }

        /// <summary>
        /// Init must have run first; otherwise allNodes is null and the lookup throws
        /// NullReferenceException. After Init, an unmapped type yields null rather than an
        /// exception, so callers must check the result.
        /// </summary>
        public static NodeLogicBase GetNode(NodeType type)
        {
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for a
            // missing type.
            return allNodes.TryGetValue(type, out var result) ? result : null;
        }

    }
}
