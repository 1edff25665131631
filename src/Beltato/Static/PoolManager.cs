/*
 * Keeps per-type pools of idle prefab instances so objects are reused rather than created and
 * destroyed. Start builds a lookup from the inspector list, makes one parent object per type under
 * this manager and prewarms it with buffer instances. Spawn takes the first idle child, or
 * instantiates a new object when the pool is empty; Despawn parks an object back under its type's
 * parent. Each parent's name is kept as the type plus its current idle count. Start must run
 * before Spawn, Despawn or AddObjectToPool, since all three read the lookup it builds.
 */
namespace Beltato.Static
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PoolManager : MonoBehaviour
    {
        private const string POOL_MANAGER_RESOURCE_PATH = "Beltato/Static/PoolManager";
        private static PoolManager _instance;

        /// <summary>
        /// One inspector entry per pool: the prefab to clone, how many to create up front and, set
        /// at runtime, the parent holding the idle instances.
        /// </summary>
        [System.Serializable]
        public class PoolData
        {
            public PoolType type;
            public GameObject prefabObject;
            public int buffer;
            [HideInInspector] public GameObject gObjectParent;
        }

        public enum PoolType
        {
            CARD,
            EQUITY,
            SECURITY_GROUP,
            COMPOSITE_INDEX,
            POSITION,
            CASH,
            LEADER_PORTFOLIO,
            TIME_RECT_TEMPLATE,
            PORTFOLIO,
            FAKE_SECURITY,
            EQUITY_PAIR_CONNECTOR,
            GROUP_CONNECTOR,
            TRANSACTION_CONNECTOR,
            SLOPE_GRAPHIC_COMPLEMENT,
            RATIO_BOX_GRAPHIC_COMPLEMENT,
            EQUITY_INFO_CARD,
            PORTFOLIO_INFO_CARD,
            GRID,
            STACKED_TILE,
            TABLE_TAG_TITTLE,
            TABLE_LINE,
            TABLE_TAG_DATA,
            STATS_INFO,
            STATS_HEAD,
            GRAPH_HEADSTONE,
            GRAPH_HEADSTONE_INDIA,
            BLANK_PORTFOLIO,
            TIME_PERSPECTIVE_SLIDER_LINE,
            STATS_PAGE_BUSINESS_OBJECT,
            LEADERBOARDS_PAGE_BO,
            COMPETE_MASTER_PORTFOLIO_CARD,
            LEADERBOARDS_PAGE_BO_MYP,
            PAST_PERFORMANCE_BO,
            SIMULATE_PORTFOLIO_INFO_CARD,
            SIMPLE_STRATEGY_PORTFOLIO,
            SIMPLE_SUBPORTFOLIO,
            SIMPLE_EQUITY,
            SIMPLE_SECURITY_GROUP,
            SIMPLE_CONNECTOR,
            COMPETE_CREATE_STRATEGY_CARD,
            COMPETE_STRATEGY_INFOCARD,
            COMPETE_SUBPORTFOLIO_INFOCARD,
            SECURITY_GROUP_INFO_CARD,
            CHALLENGE_OBJECT,
            INTRO_PORTFOLIO_INFO_CARD,
            HINT_RECTANGLE,
            HINT_RECTANGLE_ROUNDED,
            HINT_RECTANGLE_HORIZONTAL_ARROW,
            HINT_RECTANGLE_VERTICAL_ARROW,
            HINT_RECTANGLE_OUTLINE,
            HINT_CIRCLE_ARROW,
            HINT_CIRCLE_OUTLINE,
            HINT_RECTANGLE_BALLOON,
            HINT_INSTRUCTION,
            INFORMATION_LINE,
            INFORMATION_LINE_COMPACT,
            SIMPLE_STATS_PAGE_INFO_CARD,
            SIMPLE_LEADERBORDS_INFO_CARD,
            SIMPLE_PAST_PERFORMANCE_INFO_CARD,
            SIMPLE_VIEW,
            DROPBOX_ITEM,
            DROPBOX_SELECT_ALL_BUTTON,
            RULERS,
            FRONT_VIEW,
            SANDBOX_VIEW,
            GRAPH_VIEW,
            TIMEPERSPECTIVE_VIEW,
            LEADERBOARDS_USER_INFO_LINE,
            LEADERBOARDS_INFOCARD,
            LEADERBOARDS_INFOCARD_PROFILE_INFO_LINE,
            LEADERBOARDS_USER_BODY_LINE,
            TOC_ELEMENT_LESSONS,
            TOC_ELEMENT_SIMULATE,
            TOC_ELEMENT_COMPETE,
            TOC_ELEMENT_ACTIVITY,
            ETF,
            SIMPLE_ETF,
            PREDEFINED_SECURITY_INFO_CARD,
            ETF_STACKED_TILE,
            MUTUAL_FUND,
            SIMPLE_MUTUAL_FUND,
            LEADERBOARDS_PAGE_BO_CURRENT_USER,
        }

        /// <summary>
        /// Inspector-set pool list. Each type may appear only once, because a duplicate makes
        /// Dictionary.Add throw in Start.
        /// </summary>
        public List<PoolData> poolData;
        private Dictionary<PoolType, PoolData> _dictPoolData;

        public static PoolManager Instance
        {
            get { return _instance; }
        }

        private void Start()
        {
            // The static instance is assigned here rather than in the getter, so Instance stays
            // null until this Start has run.
            _instance = this;
            DontDestroyOnLoad(gameObject);
            _dictPoolData = new Dictionary<PoolType, PoolData>();
            for (int i = 0; i < poolData.Count; i++)
            {
                _dictPoolData.Add(poolData[i].type, poolData[i]);
                // The parent is named from the type and buffer, e.g. CARD with buffer 10 gives
                // CARD_10. Spawn and Despawn later rewrite the suffix with the live idle count.
                poolData[i].gObjectParent = new GameObject(poolData[i].type.ToString() + "_" + poolData[i].buffer.ToString());
                poolData[i].gObjectParent.transform.parent = transform;

                for (int j = 0; j < poolData[i].buffer; j++)
                {
                    Transform inst = Instantiate(poolData[i].prefabObject).transform;
                    inst.SetParent(poolData[i].gObjectParent.transform);
                    // Idle copies are parked at local (1000, 1000, 1000). Unlike in
                    // AddObjectToPool, they are not deactivated here.
                    inst.localPosition = new Vector3(1000f, 1000f, 1000f);
                    inst.localRotation = Quaternion.identity;
                }
            }
        }

        public GameObject Spawn(PoolType p_poolType, Transform p_parent = null, bool p_keepWorldPosition = false, bool p_activate = true)
        {
            GameObject l_go = null;
            // A pool's idle objects are the parent's children, so childCount is the idle count. An
            // unregistered type throws KeyNotFoundException from the dictionary.
            if (_dictPoolData[p_poolType].gObjectParent.transform.childCount > 0)
            {
                // Takes child 0, the longest-idle object, since Despawn appends returned objects
                // at the end. Local position is zeroed after reparenting, so p_keepWorldPosition
                // affects only rotation and scale. A null parent moves the object to the scene
                // root.
                l_go = _dictPoolData[p_poolType].gObjectParent.transform.GetChild(0).gameObject;
                l_go.transform.SetParent(p_parent, p_keepWorldPosition);
                l_go.transform.localPosition = Vector3.zero;
                l_go.SetActive(p_activate);
            }
            else
            {
                // When the pool is empty, a fresh clone is made directly under p_parent, so the
                // pool grows on demand. The clone only counts as idle once it is despawned.
                l_go = Instantiate(_dictPoolData[p_poolType].prefabObject, p_parent);
                l_go.SetActive(p_activate);
                l_go.transform.localPosition = Vector3.zero;
            }

            // The name is rewritten after each change: taking one of 10 CARD objects renames
            // CARD_10 to CARD_9.
            _stringText.Length = 0;
            _stringText.Append(_dictPoolData[p_poolType].type.ToString()).Append("_").Append(_dictPoolData[p_poolType].gObjectParent.transform.childCount);
            _dictPoolData[p_poolType].gObjectParent.name = _stringText.ToString();
            return l_go;
        }

        public T Spawn<T>(PoolType p_poolType, Transform p_parent = null, bool p_keepWorldPosition = false)
        {
            // Always activates the object before fetching its T component.
            return Spawn(p_poolType, p_parent, p_keepWorldPosition, true).GetComponent<T>();
        }

        public void Despawn(PoolType p_poolType, GameObject p_gameObject)
        {
            // The caller must pass the type the object came from, because the object is filed
            // under whatever type is given. With worldPositionStays false the local values are
            // kept, and they are then overwritten with the parking spot and identity rotation.
            p_gameObject.transform.SetParent(_dictPoolData[p_poolType].gObjectParent.transform, false);
            p_gameObject.transform.localPosition = new Vector3(1000f, 1000f, 1000f);
            p_gameObject.transform.localRotation = Quaternion.identity;
            p_gameObject.SetActive(false);

            _stringText.Length = 0;
            _stringText.Append(_dictPoolData[p_poolType].type.ToString()).Append("_").Append(_dictPoolData[p_poolType].gObjectParent.transform.childCount);
            _dictPoolData[p_poolType].gObjectParent.name = _stringText.ToString();
        }

        /// <summary>
        /// Shared name buffer with a maximum capacity of 48 characters, reused across every rename.
        /// </summary>
        private System.Text.StringBuilder _stringText = new System.Text.StringBuilder(0, 48);

        /// <summary>
        /// Grows a pool by cloning the prefab into its parent, parked and deactivated. The parent's
        /// name count is not updated until the next Spawn or Despawn.
        /// </summary>
        public void AddObjectToPool(PoolType p_poolType, int p_numberOfObjects)
        {
            for (int i = 0; i < p_numberOfObjects; ++i)
            {
                Transform inst = Instantiate(_dictPoolData[p_poolType].prefabObject).transform;
                inst.parent = _dictPoolData[p_poolType].gObjectParent.transform;
                inst.localPosition = new Vector3(1000f, 1000f, 1000f);
                inst.localRotation = Quaternion.identity;
                inst.gameObject.SetActive(false);
            }
        }
    }
}
