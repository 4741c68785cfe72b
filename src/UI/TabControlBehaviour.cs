/*
 * Keeps a list of tab prefab names and keeps at most one tab instantiated under this GameObject.
 * RegisterTab appends names in order, so indices follow registration order. Assigning TabIndex
 * destroys the current instance and builds the selected prefab through UiService's factory. Tabs
 * must therefore be registered before an index is set.
 */
using Assets.Scripts.Factories;
using Assets.Scripts.Services;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI
{
    public class TabControlBehaviour : MonoBehaviour
    {
        #region Fields

        private GameObject _activeTab;
        private UiService _uiService;

        /// <summary>
        /// -1 means no tab is built yet, so the first assignment of 0 still builds a tab.
        /// </summary>
        private int _tabIndex = -1;

        private readonly List<string> _tabPrefabs = new List<string>();

        #endregion

        #region Inject

        [Inject]
        public void Inject(UiService uiService)
        {
            _uiService = uiService;
        }

        #endregion


        #region Methods

        public void RegisterTab(string prefab)
        {
            _tabPrefabs.Add(prefab);
        }


        #endregion


        public int TabIndex
        {
            set
            {
                // The same index, a negative one or one past the registered count is ignored. With
                // 3 tabs, setting 3 keeps the current tab.
                if (_tabIndex != value && value >= 0 && value < _tabPrefabs.Count)
                {
                    if (_activeTab != null)
                    {
                        // Unity's Destroy takes effect at the end of the frame, so the old and new
                        // tabs briefly coexist.
                        Destroy(_activeTab);
                    }

                    _tabIndex = value;
                    buildTab(value);
                }
            }
            get
            {
                return _tabIndex;
            }

        }

        private void buildTab(int index)
        {
            var description = FactoryDescriptionBuilder
                .Object(EFactoryType.UI)
                .Prefab(_tabPrefabs[index])
                .Parent(gameObject)
                .Build();

            _activeTab = _uiService.Factory.Create(description);
        }
    }
}
