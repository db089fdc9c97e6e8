/*
 * Assigns each visual-script node kind an explicit int, grouped by range: 10000s for comparisons,
 * conditions, lists and inventory; 11000s and 12000s for getters; 20000s for waits; 30000s for
 * actions; 40000s for variables; 50000s for arithmetic and strings. Because C# enums accept
 * duplicate values without error, a new member must take an unused number, or it silently aliases
 * an existing kind. Changing a value changes which kind an int maps to.
 */
using Elrolix.VisualScripting.Nodes;
using Elrolix.VisualScripting.Nodes.Conditions;
using Elrolix.VisualScripting.Nodes.Conditions.Compare;
using Elrolix.VisualScripting.Nodes.Conditions.Comparison;
using Elrolix.VisualScripting.Nodes.Delayed;
using Elrolix.VisualScripting.Nodes.Field;
using Elrolix.VisualScripting.Nodes.Files;
using Elrolix.VisualScripting.Nodes.Models;
using Elrolix.VisualScripting.Nodes.Numbers;
using Elrolix.VisualScripting.Nodes.Profiles;
using Elrolix.VisualScripting.Nodes.SmartObjects;
using Elrolix.VisualScripting.Nodes.Strings;
using Elrolix.VisualScripting.Nodes.VariableSetters;
using Elrolix.VisualScripting.Nodes.VariableGetters;
using Elrolix.VisualScripting.Nodes.Lists;
using Elrolix.VisualScripting.Nodes.Randoms;
using Elrolix.VisualScripting.Nodes.Inventories;

namespace Elrolix.VisualScripting
{
    internal enum NodeType
    {
        /// <summary>
        /// Custom stands alone at 1; every other kind is 10001 or higher.
        /// </summary>
        Custom = 1,

		/// <summary>
		/// Numeric comparisons start at 10001 in the order Greater, Lower, GreaterOrEqual,
		/// LowerOrEqual, Equal, NotEqual.
		/// </summary>
		NumberCompareGreater = 10001,
		NumberCompareLower = 10002,
		NumberCompareGreaterOrEqual = 10003,
		NumberCompareLowerOrEqual = 10004,
	    NumberCompareEqual = 10005,
		NumberCompareNotEqual = 10006,
		NumberClamp = 10007,
		NumberIsInRangeInclusive = 10008,
		NumberIsInRangeExclusive = 10009,
		ConditionAnd = 10010,
		ConditionOr = 10011,
		ConditionIf = 10012,
		ConditionSwitch = 10013,

		ModelCompareEqual = 10014,
		
		/// <summary>
		/// Uses the same comparison order as 10001–10006, shifted by 14: FieldNumberWaitGreater is
		/// 10001 + 14 = 10015.
		/// </summary>
		FieldNumberWaitGreater = 10015,
		FieldNumberWaitLower = 10016,
		FieldNumberWaitGreaterOrEqual = 10017,
		FieldNumberWaitLowerOrEqual = 10018,
		FieldNumberWaitEqual = 10019,
		FieldNumberWaitNotEqual = 10020,

		ConditionSwitchString = 10021,

		StringToNumber = 10022,
		ConditionNot = 10023,
		StringCompareEqual = 10024,
		StringCompareIncludes = 10025,
		StringCompareStartsWith = 10026,
		StringCompareEndsWith = 10027,
		
		/// <summary>
		/// Both segmentation switches remain, at 10028 and 10033.
		/// </summary>
		SegmentationSwitchOld = 10028,
		ABTest = 10029,

		FieldStringWaitEqual = 10030,
		FieldStringWaitNotEqual = 10031,
		FieldBoolWaitEqual = 10032,
		SegmentationSwitch = 10033,
			
		/// <summary>
		/// Jumps to 10063, leaving 10045–10062 unassigned, so declaration order here is not numeric
		/// order.
		/// </summary>
		NumberMRound = 10063,
		StringIsNullOrEmpty = 10064,
		
		RandomInt = 10065,
		RandomFloat = 10066,
		
		OnFieldСhanged = 10067,
		
		/// <summary>
		/// 10068 and 10069 are unassigned.
		/// </summary>
		ConditionRepeat = 10070,

		/// <summary>
		/// List kinds fill 10034–10044, numerically before the members declared above them.
		/// </summary>
		ListGetItemAtIndex = 10034,
		ListGetFirstItem = 10035,
		ListGetLastItem = 10036,
		ListAddItem = 10037,
		ListRemoveItem = 10038,
		ListCreate = 10039,
		ListClear = 10040,
		ListGetSize = 10041,
		ListForEach = 10042,
		ListContains = 10043,
		ListGetRandomItem = 10044,

		/// <summary>
		/// Inventory kinds occupy 10100–10109.
		/// </summary>
		InventoryGetItemCount = 10100,
		InventoryAddItems = 10101,
		InventoryRemoveItems = 10102,
		
		OnInventoryItemCountChanged = 10103,
		/// <summary>
		/// The six waits repeat the comparison order of 10001–10006, offset by 103.
		/// </summary>
		WaitInventoryItemCountGreater = 10104,
		WaitInventoryItemCountLower = 10105,
		WaitInventoryItemCountGreaterOrEqual = 10106,
		WaitInventoryItemCountLowerOrEqual = 10107,
		WaitInventoryItemCountEqual = 10108,
		WaitInventoryItemCountNotEqual = 10109,

		/// <summary>
		/// Profile and model getters occupy 11000–11008.
		/// </summary>
		GetProfileValue = 11000,
		GetPlayTime = 11001,
		GetTimeSinceInstall = 11002,
		GetModelParam = 11003,
		GetModel = 11004,
		WasDocumentPurchased = 11005,
		FindModel = 11006,
		CreateModel = 11007,
		WasProductPurchased = 11008,

		/// <summary>
		/// Spend and time getters occupy 12000–12003.
		/// </summary>
		GetTotalSpend = 12000,
		GetLastPurchaseTime = 12001,
		GetMaxPay = 12002,
		GetTimeNow = 12003,

		/// <summary>
		/// Wait-style kinds occupy 20001–20007.
		/// </summary>
		OnTimePassed = 20001,
		OnPlayTimePassed = 20002,
		WaitForOfferPurchase = 20003,
		WaitDocumentPurchased = 20004,
		WaitTimeSinceLastPurchase = 20005,
		WaitHardPurchase = 20006,
		WaitSoftPurchase = 20007,

		/// <summary>
		/// Actions occupy 30001–30016 without gaps.
		/// </summary>
		SetProfileValue = 30001,
		ActivateOffer = 30002,
		DeactivateOffer = 30003,
		Log = 30004,
		ResetScript = 30005,
		Parallel = 30006,
		CallsCounter = 30007,
		ActivateMultiplier = 30008,
		ResetMultiplier = 30009,
		OnScriptWillExit = 30010,
		Empty = 30011,

		ActivateOfferGroup = 30012,
		DeactivateOfferGroup = 30013,
		RunFunction = 30014,
		Limit = 30015,
		
		StopGameEvent = 30016,
		
		/// <summary>
		/// Typed profile setters restart at 30101 so they stay apart from the general actions.
		/// </summary>
		SetProfileNumberValue = 30101,
		SetProfileStringValue = 30102,
		SetProfileBooleanValue = 30103,
		SetProfileLongValue = 30104,
		
		/// <summary>
		/// Getters take even values and setters odd ones, in pairs: GetLongVariable 40016,
		/// SetLongVariable 40017.
		/// </summary>
		GetNumberVariable = 40000,
		SetNumberVariable = 40001,
		GetStringVariable = 40002,
		SetStringVariable = 40003,
		GetBaseModelVariable = 40004,
		SetBaseModelVariable = 40005,
		GetBaseDataVariable = 40006,
		SetBaseDataVariable = 40007,
		GetBooleanVariable = 40008,
		SetBooleanVariable = 40009,
		GetParamPathVariable = 40010,
		SetParamPathVariable = 40011,
		GetTemplateVariable = 40012,
		SetTemplateVariable = 40013,
		GetObjectVariable = 40014,
		SetObjectVariable = 40015,
		GetLongVariable = 40016,
		SetLongVariable = 40017,

		/// <summary>
		/// Increment and decrement alternate, number first (40100, 40101), then long (40102,
		/// 40103).
		/// </summary>
		IncrementNumberVariable = 40100,
		DecrementNumberVariable = 40101,
		IncrementLongVariable = 40102,
		DecrementLongVariable = 40103,
		
		/// <summary>
		/// Arithmetic kinds occupy 50000–50006.
		/// </summary>
		NumberAdd = 50000,
		NumberSubtract = 50001,
		NumberMultiply = 50002,
		NumberDivide = 50003,
		NumberPower = 50004,
		NumberModulo = 50005,
		NumberDivideFloor = 50006,

		/// <summary>
		/// String operations start at 50100, apart from the arithmetic range.
		/// </summary>
		StringConcat = 50100,
	}
}
