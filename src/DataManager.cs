using System;
using System.Collections.Generic;
using System.Linq;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.Core;
using Elrolix.Models.LiveOps;
using Elrolix.Models.SmartObjects;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix
{
    /// <summary>
    /// Holds the content models and the current user context. Each concrete model class reads its
    /// documents from the dictionary named after its template, the class full name without
    /// "Elrolix.Models." (for example "SmartObjects.GameOffer"), which holds a JSON array of that
    /// class. Documents are kept by ixvotraId and all of them are replaced each time storage
    /// prepares the models, at start and after a content update.
    /// </summary>
    public static class DataManager
    {
        private const string MODELS_NAMESPACE = "Elrolix.Models.";

        private static Dictionary<string, BaseModel> _models = new Dictionary<string, BaseModel>();
        private static Dictionary<string, BaseModel[]> _modelsByTemplate = new Dictionary<string, BaseModel[]>();
        private static string _userContextId;

        /// <summary>
        /// The concrete model classes of this assembly; all of them live under Elrolix.Models.
        /// </summary>
        private static readonly Type[] _modelTypes = typeof(BaseModel).Assembly.GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters &&
                           type != typeof(BaseModel) && typeof(BaseModel).IsAssignableFrom(type))
            .ToArray();

        public static CoreData Core { get; } = new CoreData();
        internal static LiveOpsData LiveOps { get; } = new LiveOpsData();
        internal static SmartObjectsData SmartObjects { get; } = new SmartObjectsData();

        internal static void Init()
        {
            // Removed first, so an Init after CleanUp does not load the models twice.
            Storage.OnPrepareModelsAndData -= LoadModels;
            Storage.OnPrepareModelsAndData += LoadModels;
        }

        public static string GetClassName<T>()
        {
            return GetClassName(typeof(T));
        }

        private static string GetClassName(Type type)
        {
            return type.FullName.Substring(MODELS_NAMESPACE.Length);
        }

        /// <summary>
        /// A null or unknown id, or a model of another type, gives null.
        /// </summary>
        public static T GetModelByIxvotraId<T>(string ixvotraId) where T : BaseModel
        {
            if (ixvotraId == null || !_models.TryGetValue(ixvotraId, out var model))
                return null;

            return model as T;
        }

        /// <summary>
        /// One entry per id, null where the id does not resolve.
        /// </summary>
        public static T[] GetModelsByIxvotraId<T>(string[] ixvotraIds) where T : BaseModel
        {
            var models = new T[ixvotraIds.Length];
            for (var i = 0; i < ixvotraIds.Length; i++)
                models[i] = GetModelByIxvotraId<T>(ixvotraIds[i]);
            return models;
        }

        /// <summary>
        /// The documents of the template's dictionary in their order, or null when no such
        /// dictionary was loaded.
        /// </summary>
        public static BaseModel[] GetModelsByTemplate(string template)
        {
            return template != null && _modelsByTemplate.TryGetValue(template, out var models) ? models : null;
        }

        /// <summary>
        /// Copies the model with sourceIxvotraId and keeps the copy under newIxvotraId, replacing
        /// any earlier model with that id, so a reference changed to the new id finds the copy.
        /// </summary>
        public static T CreateClone<T>(string sourceIxvotraId, string newIxvotraId) where T : BaseModel
        {
            var clone = GetModelByIxvotraId<BaseModel>(sourceIxvotraId).CloneModel();
            clone.IxvotraId = newIxvotraId;
            _models[newIxvotraId] = clone;
            return clone as T;
        }

        public static T[] ValidateListOfDocuments<T>(T[] documents) where T : BaseModel
        {
            return OverridesManager.ValidateListOfDocuments(GetCurrentUserData()?.EnvId, documents);
        }

        public static List<T> ValidateListOfDocuments<T>(List<T> documents) where T : BaseModel
        {
            return OverridesManager.ValidateListOfDocuments(GetCurrentUserData()?.EnvId, documents);
        }

        /// <summary>
        /// Outside any user context the loaded user is the current one; inside a context only the
        /// user it names is, and null is returned for any other.
        /// </summary>
        internal static Server.UserData GetCurrentUserData()
        {
            var userData = IxvotraProfileManager.UserData;
            if (_userContextId != null && userData?.EnvId != _userContextId)
                return null;

            return userData;
        }

        /// <summary>
        /// Runs logic with userId as the current user context; the previous context comes back
        /// afterwards, so contexts may nest.
        /// </summary>
        public static void RunLogicInUserContext(string userId, Action logic)
        {
            var previousUserId = _userContextId;
            _userContextId = userId;
            try
            {
                logic();
            }
            finally
            {
                _userContextId = previousUserId;
            }
        }

        /// <summary>
        /// Handles Storage.OnPrepareModelsAndData. A dictionary that is missing is skipped; one
        /// that cannot be read is logged and skipped, so the rest still load.
        /// </summary>
        private static void LoadModels()
        {
            var models = new Dictionary<string, BaseModel>();
            var modelsByTemplate = new Dictionary<string, BaseModel[]>();

            foreach (var type in _modelTypes)
            {
                var template = GetClassName(type);
                var raw = Storage.GetRawDictionary(template);
                if (string.IsNullOrEmpty(raw))
                    continue;

                try
                {
                    var documents = new List<BaseModel>();
                    var array = (System.Collections.IList) JsonConvert.DeserializeObject(raw, typeof(List<>).MakeGenericType(type));
                    foreach (BaseModel document in array)
                    {
                        models[document.IxvotraId] = document;
                        documents.Add(document);
                    }

                    modelsByTemplate[template] = documents.ToArray();
                }
                catch (Exception e)
                {
                    IxvotraLogger.Critical($"[DataManager] Can not read the dictionary {template}: {e.Message}", true);
                }
            }

            _models = models;
            _modelsByTemplate = modelsByTemplate;

            Core.Languages = GetDocuments<Language>();
            LiveOps.DailyBonuses = GetDocuments<DailyBonus>();
            SmartObjects.OverrideInfos = GetDocuments<OverrideInfo>();
            RegisterConditionalTemplates();

            // Set last, so handlers of OnChanged find every model in place.
            SmartObjects.SmartConfig.Set(GetDocuments<SmartConfig>().FirstOrDefault());
        }

        /// <summary>
        /// Every type deriving from ConditionalTemplate that has documents is registered with its
        /// full list; the lists of the previous load are dropped first. Override groups are held
        /// inside override infos and evaluated by OverridesManager, so they are not among these.
        /// </summary>
        private static void RegisterConditionalTemplates()
        {
            ConditionalTemplatesManager.InitModels();

            var register = typeof(ConditionalTemplatesManager).GetMethod(nameof(ConditionalTemplatesManager.RegisterDocuments));
            foreach (var type in _modelTypes)
            {
                if (!typeof(ConditionalTemplate).IsAssignableFrom(type) ||
                    !_modelsByTemplate.TryGetValue(GetClassName(type), out var documents))
                    continue;

                var list = documents.Cast<ConditionalTemplate>().ToList();
                register.MakeGenericMethod(type).Invoke(null, new object[] {list});
            }
        }

        private static List<T> GetDocuments<T>() where T : BaseModel
        {
            return _modelsByTemplate.TryGetValue(GetClassName<T>(), out var documents)
                ? documents.Cast<T>().ToList()
                : new List<T>();
        }

        public class CoreData
        {
            public List<Language> Languages { get; internal set; } = new List<Language>();
        }

        internal class LiveOpsData
        {
            public List<DailyBonus> DailyBonuses { get; internal set; } = new List<DailyBonus>();
        }

        internal class SmartObjectsData
        {
            /// <summary>
            /// The first document of the SmartObjects.SmartConfig dictionary.
            /// </summary>
            public ModelHolder<Models.SmartObjects.SmartConfig> SmartConfig { get; } = new ModelHolder<Models.SmartObjects.SmartConfig>();

            public List<OverrideInfo> OverrideInfos { get; internal set; } = new List<OverrideInfo>();

            /// <summary>
            /// Empties the group without raising OnChanged; its subscribers stay.
            /// </summary>
            public void Clear()
            {
                SmartConfig.Clear();
                OverrideInfos = new List<OverrideInfo>();
            }
        }

        internal class ModelHolder<T> where T : BaseModel
        {
            private T _model;

            /// <summary>
            /// Raised with the new document, null included, whenever another document is set.
            /// </summary>
            public event Action<BaseModel> OnChanged;

            public T Get()
            {
                return _model;
            }

            internal void Set(T model)
            {
                if (_model == model)
                    return;

                _model = model;
                OnChanged?.Invoke(model);
            }

            internal void Clear()
            {
                _model = null;
            }
        }
    }
}
