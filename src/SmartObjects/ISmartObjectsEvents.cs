using Elrolix.Models.SmartObjects;
using Elrolix.VisualScripting;
using IxvotraSDK.Models;

namespace Elrolix.SmartObjects
{
    /// <summary>
    /// The Preserve attribute with AllMembers keeps every callback from being removed by code
    /// stripping, even if no managed code calls them directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface ISmartObjectsEvents
    {
		/// <summary>
		/// Это событие, когда система не может определить следующий профиль пользователя
		/// </summary>
		void OnSystemProfileConflictAppeared();
        
        /// <summary>
        /// Когда активирован новый игровой оффер
        /// </summary>
        /// <param name="offerInfo"></param>
        void OnNewOfferActivated(Data.SmartObjects.OfferInfo offerInfo);
		
		/// <summary>
		/// Когда активирована пакетная игровая оффер
		/// </summary>
		/// <param name="offerInfo"></param>
		void OnNewOfferGroupActivated(Data.SmartObjects.OfferGroupInfo offerInfo);
        
        /// <summary>
        /// Когда игровой оффер становится неактивным
        /// </summary>
        /// <param name="offerInfo"></param>
        /// <param name="wasPurchased">был куплен или нет</param>
        void OnOfferDeactivated(Data.SmartObjects.OfferInfo offerInfo, bool wasPurchased);
		
		/// <summary>
		/// Когда пакетная игровая оффер становится неактивной
		/// </summary>
		/// <param name="offerInfo"></param>
		/// <param name="wasPurchased">был куплен или нет</param>
		void OnOfferGroupDeactivated(Data.SmartObjects.OfferGroupInfo offerInfo, bool wasPurchased);
        
        /// <summary>
        /// Когда активируется новое событие
        /// </summary>
        /// <param name="eventInfo"></param>
        void OnNewEventActivated(Data.SmartObjects.EventInfo eventInfo);
        
        /// <summary>
        /// Когда событие становится неактивным
        /// </summary>
        /// <param name="eventInfo"></param>
        void OnEventDeactivated(Data.SmartObjects.EventInfo eventInfo);

		/// <summary>
		/// Когда оффер был куплен
		/// </summary>
		/// <param name="offerInfo"></param>
		void OnOfferPurchased(Data.SmartObjects.OfferInfo offerInfo);

		/// <summary>
		/// Когда пакетная оффер была куплена
		/// </summary>
		/// <param name="offerInfo"></param>
		/// <param name="storeItem"></param>
		void OnOfferGroupPurchased(Data.SmartObjects.OfferGroupInfo offerInfo, StoreItem storeItem);

		/// <summary>
		/// На случай, если при покупке игрового оффера закончился магазин и нужно показать сообщение
		/// </summary>
		/// <param name="offerInfo"></param>
		/// <param name="error"></param>
		void OnOfferFailedToPurchase(Data.SmartObjects.OfferInfo offerInfo, string error);

		/// <summary>
		/// На случай, если при покупке продукта из магазина закончился магазин и нужно показать сообщение
		/// </summary>
		/// <param name="storeItem"></param>
		/// <param name="error"></param>
		void OnStoreItemFailedToPurchase(StoreItem storeItem, string error);

		/// <summary>
		/// Когда изменился сегмент, в котором находится пользователь. Не сработает, если обновление запрошено было скриптом
		/// </summary>
		/// <param name="segmentInfo"></param>
        void OnSegmentUpdated(Data.SmartObjects.SegmentInfo segmentInfo);
        
        /// <summary>
        /// This is raised when user profiles finish loading, which is a separate signal from
        /// OnSmartObjectsInitialized.
        /// </summary>
        void OnUserProfilesLoaded();
        
        /// <summary>
        /// Когда всё инициализировано и можно уже использовать
        /// </summary>
        void OnSmartObjectsInitialized();
        
        /// <summary>
        /// Когда на клиенте стартует новый АВ тест
        /// </summary>
        /// <param name="abTestInfo">Инфо о текущем АВ тесте</param>
        void OnAbTestStarted(LiveOps.ABTests.TestData abTestInfo);

		/// <summary>
		/// Когда на клиенте выключается АВ тест
		/// </summary>
		/// <param name="abTestInfo">Инфо о текущем АВ тесте</param>
		void OnAbTestEnded(LiveOps.ABTests.TestData abTestInfo);

	}
}
