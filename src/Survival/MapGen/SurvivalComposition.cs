/*
 * Lets a piece hold alternative layouts: a SurvivalComposition node's variant children are
 * alternatives, and variants may contain further nodes. Visit walks the nodes depth-first,
 * entering only the chosen variant of each. Roll records one weighted pick per visited node, and
 * Apply replays such a list in the same visit order to show the chosen variants and disable or
 * destroy the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Survival.MapGen
{
    /// Узел раскладки фигуры. Ребёнок со SurvivalCompositionVariant — вариант,
    /// остальное игнорируется. Порядок детей — порядок вариантов при выборе.
    [DisallowMultipleComponent]
    public class SurvivalComposition : MonoBehaviour
    {
        /// <summary>
        /// Only direct children count, in sibling order. That order defines the indices used by
        /// picks and PickIndex.
        /// </summary>
        public void GetVariants(List<SurvivalCompositionVariant> variants)
        {
            variants.Clear();
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent(out SurvivalCompositionVariant variant))
                    variants.Add(variant);
            }
        }

        public List<SurvivalCompositionVariant> GetVariants()
        {
            var variants = new List<SurvivalCompositionVariant>();
            GetVariants(variants);
            return variants;
        }

        /// Индекс активного варианта или -1.
        public int ShownIndex()
        {
            // The index counts only variant children, so it matches GetVariants; the first active
            // variant is the one reported.
            var i = 0;
            foreach (Transform child in transform)
            {
                if (!child.TryGetComponent(out SurvivalCompositionVariant _))
                    continue;
                if (child.gameObject.activeSelf)
                    return i;
                i++;
            }

            return -1;
        }
    }

    /// Разворачивание раскладок: обход узлов, случайный выбор вариантов
    /// (детерминированный поток) и наложение выбора на иерархию.
    public static class SurvivalCompositions
    {
        public static void Collect(Transform parent, List<SurvivalComposition> result)
        {
            // Descent stops at the first composition on each branch. Compositions inside its
            // variants are reached later, through Visit.
            foreach (Transform child in parent)
            {
                if (child.TryGetComponent(out SurvivalComposition composition))
                    result.Add(composition);
                else
                    Collect(child, result);
            }
        }

        public static bool Any(Transform root)
        {
            return root.GetComponentInChildren<SurvivalComposition>(true) != null;
        }

        public static void Visit(Transform root,
            Func<SurvivalComposition, List<SurvivalCompositionVariant>, int> choose)
        {
            // Depth-first: a node's chosen subtree is visited before its next sibling, so the
            // number and order of calls depend on earlier choices. Roll and Apply rely on this
            // order matching for the same hierarchy.
            var nodes = new List<SurvivalComposition>();
            Collect(root, nodes);
            foreach (var node in nodes)
            {
                if (!node)
                    continue;
                var variants = node.GetVariants();
                var chosen = choose(node, variants);
                if (chosen >= 0 && chosen < variants.Count && variants[chosen])
                    Visit(variants[chosen].transform, choose);
            }
        }

        /// Новый случайный выбор.
        public static void Roll(Transform root, MapRng rng, List<int> picks)
        {
            picks.Clear();
            // Adds one pick per visited node, in visit order. Apply maps each pick back to the
            // node that produced it.
            Visit(root, (_, variants) =>
            {
                var pick = PickIndex(variants, rng);
                picks.Add(pick);
                return pick;
            });
        }

        /// Новый выбор, отличный от выборов набора.
        public static void RollDistinct(Transform root, MapRng rng, List<int> picks,
            HashSet<string> used, int tries = 8)
        {
            // After tries collisions the last roll is kept even though it repeats. An empty pick
            // list, from a hierarchy with no compositions, returns at once.
            for (var i = 0; i < tries; i++)
            {
                Roll(root, rng, picks);
                if (picks.Count == 0 || used.Add(Key(picks)))
                    return;
            }
        }

        /// Ключ набора выборов: выборы через запятую.
        public static string Key(List<int> picks)
        {
            return string.Join(",", picks);
        }

        /// Наложение выбора: destroy — невыбранные варианты удаляются, иначе отключаются.
        public static void Apply(Transform root, List<int> picks, bool destroy)
        {
            var at = 0;
            Visit(root, (_, variants) =>
            {
                // A list shorter than the visit count gives -1 to the remaining nodes. That hides
                // or removes all their variants and stops descent there.
                var pick = at < picks.Count ? picks[at] : -1;
                at++;
                for (var i = 0; i < variants.Count; i++)
                {
                    var variant = variants[i];
                    if (!variant || i == pick)
                        continue;
                    if (destroy)
                        UnityEngine.Object.DestroyImmediate(variant.gameObject);
                    else
                        variant.gameObject.SetActive(false);
                }

                if (pick >= 0 && pick < variants.Count && variants[pick])
                    variants[pick].gameObject.SetActive(true);
                return pick;
            });
        }

        /// -1, если нечего выбирать.
        public static int PickIndex(List<SurvivalCompositionVariant> variants, MapRng rng)
        {
            // A weighted draw over non-null variants, with negative weights counted as zero. If
            // every weight is zero, each variant gets one share instead. Example: weights 10, 0,
            // 30 give a roll in [0,40); roll 25 drops to 15, stays 15 at the zero weight, and goes
            // below zero at index 2. A zero weight is never picked while any weight is positive.
            var sum = 0;
            var count = 0;
            foreach (var variant in variants)
            {
                if (!variant)
                    continue;
                sum += Mathf.Max(0, variant.Weight);
                count++;
            }

            if (count == 0)
                return -1;
            var equal = sum <= 0;
            var roll = rng.Range(0, equal ? count : sum);
            for (var i = 0; i < variants.Count; i++)
            {
                var variant = variants[i];
                if (!variant)
                    continue;
                roll -= equal ? 1 : Mathf.Max(0, variant.Weight);
                if (roll < 0)
                    return i;
            }

            return -1;
        }
    }
}
