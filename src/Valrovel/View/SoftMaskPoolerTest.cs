/*
 * Creates 20 HUDEventElement copies under parent on Awake, by the route chosen in
 * instancingMethod: a MonoBehaviourPooler fed with 20 empty data objects whose elements are then
 * switched on, a SimplePooler drawn from 20 times, or 20 direct Instantiate calls. Only the pooler
 * for the chosen route is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SoftMaskPoolerTest : MonoBehaviour
    {
        [Header("Pooler Test")]
        [SerializeField] private Transform parent = null;
        [SerializeField] private HUDEventElement pooledItem = null;

        [Header("Instancing Method")]
        public InstantiationMethod instancingMethod;

        public enum InstantiationMethod
        {
            MonoBehaviourPooler,
            SimplePooler,
            DirectInstantiation
        }

        /// <summary>
        /// Holds no fields; instances exist only to give the MonoBehaviourPooler one data entry per
        /// element.
        /// </summary>
        [Serializable]
        public class SoftMaskDummyData
        {
        }

        private SimplePooler<HUDEventElement> simplePooler;
        private MonoBehaviourPooler<SoftMaskDummyData, HUDEventElement> monoPooler;

        private void Awake()
        {
            // Only the pooler for the chosen method is constructed, so the other pooler field
            // stays null and the matching public methods rely on that choice.
            if (instancingMethod == InstantiationMethod.MonoBehaviourPooler)
            {
                monoPooler = new MonoBehaviourPooler<SoftMaskDummyData, HUDEventElement>(pooledItem, parent);
                InstantiateItemsFromMonoPooler();
            }
            else if (instancingMethod == InstantiationMethod.SimplePooler)
            {
                // Passes 20 to the pooler constructor, the same count drawn in
                // InstantiateItemsFromSimplePooler.
                simplePooler = new SimplePooler<HUDEventElement>(pooledItem, parent, 20);
                InstantiateItemsFromSimplePooler();
            }
            else if (instancingMethod == InstantiationMethod.DirectInstantiation)
            {
                InstantiateItemsDirectly();
            }
        }

        public void InstantiateItemsFromMonoPooler()
        {
            var data = new List<SoftMaskDummyData>();

            for (int i = 0; i < 20; i++)
            {
                var dummyData = new SoftMaskDummyData();

                data.Add(dummyData);
            }

            // The pooler is cleared, given the 20 entries, and then each active data and element
            // pair is passed to SetMonoBehaviourPoolerDummyData.
            monoPooler.Clear();
            monoPooler.SetActive(data, false);
            monoPooler.MapActive(SetMonoBehaviourPoolerDummyData);
        }

        public void InstantiateItemsFromSimplePooler()
        {
            for (int i = 0; i < 20; i++)
            {
                var item = GetItemFromPooler();
            }
        }

        public HUDEventElement GetItemFromPooler()
        {
            var item = simplePooler.Get();
            return item;
        }

        public void InstantiateItemsDirectly()
        {
            for (int i = 0; i < 20; i++)
            {
                var item = Instantiate(pooledItem, parent);
            }
        }

        /// <summary>
        /// Ignores the data and only activates the element's GameObject.
        /// </summary>
        public void SetMonoBehaviourPoolerDummyData(SoftMaskDummyData data, HUDEventElement item)
        {
            item.gameObject.SetActive(true);
        }
    }
}
