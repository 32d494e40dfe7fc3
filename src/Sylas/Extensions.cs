/*
 * Extension helpers for the skill states. SphereSearch candidates can be reordered by distance or
 * health, or filtered by liveness or against a tether target list, and each helper returns the
 * same search so calls can be chained. A BullseyeSearch can be narrowed to elites and champions,
 * and small helpers assign materials, textures, tooltip strings and scaled numbers.
 */
using BepInEx;
using R2API;
using UnityEngine;
using RoR2;
using RoR2.UI;
using R2API.Utils;
using System.Linq;
using System.Collections.Generic;
using RoR2.Skills;
using Decalicious;
using UnityEngine.UI;
using RoR2.ContentManagement;

namespace Sylas
{
    static class Extensions
    {
        /// <summary>
        /// Sorts candidatesMapping by squared distance from the search origin, nearest first; the
        /// squared length gives the same order without square roots. An empty search comes back
        /// unchanged.
        /// </summary>
        public static SphereSearch OrderByDistance(this SphereSearch s)
        {
            if (s.searchData.candidatesCount == 0) return s;
            else
            {
                s.searchData.candidatesMapping = s.searchData.candidatesMapping.OrderBy((int i) =>
                    (s.searchData.GetCandidate(i).hurtBox.transform.position - s.origin).sqrMagnitude).ToArray();
                return s;
            }
        }

        public static SphereSearch OrderByHealth(this SphereSearch s, bool lowest = true)
        {
            if (s.searchData.candidatesCount == 0) return s;
            else
            {
                // Bubble sort: adjacent entries of candidatesMapping are swapped when out of
                // order, and passes repeat until one pass makes no swap. With lowest true the
                // least health comes first; with false, the most.
                bool swapped = true;
                while (swapped)
                {
                    swapped = false;
                    ref SphereSearch.Candidate first = ref s.searchData.GetCandidate(0);
                    for (int i = 1; i < s.searchData.candidatesCount; i++)
                    {
                        ref SphereSearch.Candidate second = ref s.searchData.GetCandidate(i);
                        bool shift = false;
                        if (lowest)
                            shift = first.hurtBox.healthComponent.health > second.hurtBox.healthComponent.health;
                        else
                            shift = first.hurtBox.healthComponent.health < second.hurtBox.healthComponent.health;
                        // first is only moved on when no swap happens.
                        if (shift) { Util.Swap(ref s.searchData.candidatesMapping[i - 1], ref s.searchData.candidatesMapping[i]); swapped = true; }
                        else first = ref second;
                    }
                }                
                return s;               
            }
        }

        public static SphereSearch FilterOutHurtBoxes(this SphereSearch s, List<KeyValuePair<TetherVfx, HealthComponent>> targets)
        {
            // Walks backwards so RemoveCandidate never shifts an index that is still to be
            // visited. Drops any candidate whose health component is already a Value in targets.
            for (int i = s.searchData.candidatesCount - 1; i >= 0; i--)
                if (targets.Any((KeyValuePair<TetherVfx, HealthComponent> x) => x.Value == s.searchData.GetCandidate(i).hurtBox.healthComponent))
                    s.searchData.RemoveCandidate(i);
            return s;
        }

        public static SphereSearch FilterByLiveEntities(this SphereSearch s)
        {            
            // Also walks backwards, removing candidates whose health component is not alive.
            for (int i = s.searchData.candidatesCount - 1; i >= 0; i--)
                if(!s.searchData.GetCandidate(i).hurtBox.healthComponent.alive)
                    s.searchData.RemoveCandidate(i);
            return s;
        }

        public static void GetBossesAndElites(this BullseyeSearch b)
        {
            // Keeps only candidates whose body is elite or champion.
            b.candidatesEnumerable.RemoveAll((v) => !v.hurtBox.healthComponent.body.isElite && !v.hurtBox.healthComponent.body.isChampion);
        }

        public static GameObject NewSyringe(this GameObject g, params Material[] m)
        {
            // Materials are matched by position: m[0] goes to the first active child MeshRenderer,
            // m[1] to the trail and m[2] to the particle renderer, so at least three are needed.
            g.GetComponentsInChildren<MeshRenderer>(false)[0].material = m[0];
            g.GetComponent<TrailRenderer>().material = m[1];
            g.GetComponent<ParticleSystemRenderer>().material = m[2];
            return g;
        }

        public static Material SwapTexture(this Material m, Texture2D t)
        {
            m.mainTexture = t;
            return m;
        }

        public static GameObject SwapMaterials(this GameObject g, Material[] m)
        {
            Renderer[] r = g.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < r.Length; i++)
            {
                // m needs an entry for every child renderer, in renderer order; a null entry
                // leaves that renderer's material as it is.
                if (m[i])
                {
                    r[i].material = m[i];
                }
            }
            return g;
        }

        public static float Mult(this float f, float mult = 100)
        {
            // With the default multiplier, 0.25f becomes 25f.
            return f * mult;
        }

        public static Color ToRGB255(this Color c, string title, string body)
        {
            // Divides each channel by 255, so (255, 128, 0) becomes (1, about 0.5, 0), with alpha
            // 1.
            return new Color(c.r / 255, c.g / 255, c.b / 255);
        }

        public static void SetStrings(this TooltipProvider t, string title, string body)
        {            
            t.overrideTitleText = title; t.overrideBodyText = body; 
        }
    }
}
