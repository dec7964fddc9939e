/*
 * Shows a short-lived floating icon above a transform. Show clones the template for the kind. Each
 * LateUpdate moves normalized time k from 0 to 1 over the lifetime: the icon rises, drifts, and
 * turns horizontally toward the camera. It destroys itself when k reaches 1 or its target is gone.
 */
using HarmonyLib;
using UnityEngine;

namespace CozyCritters
{
    public class Emote : MonoBehaviour
    {
        public enum Kind { Heart, Zzz, Cloud, Star }

        private Transform m_follow;
        private float m_height;
        private float m_t;
        private float m_life;
        private Vector3 m_drift;

        public static void Show(Kind kind, Transform follow, float height)
        {
            var prefab = Prefabs.EmoteTemplate(kind);
            if (!prefab || !follow) return;
            var go = Object.Instantiate(prefab);
            go.SetActive(true);
            var e = go.AddComponent<Emote>();
            e.m_follow = follow;
            e.m_height = height;
            // Zzz icons last 2.4 s, all others 1.6 s.
            e.m_life = kind == Kind.Zzz ? 2.4f : 1.6f;
            e.m_drift = new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0f, UnityEngine.Random.Range(-0.05f, 0.05f));
            e.Place(0f);
        }

        private void Place(float k)
        {
            if (!m_follow) { Destroy(gameObject); return; }
            transform.position = m_follow.position + Vector3.up * (m_height + 0.06f + k * 0.18f) + m_drift * k;
            var cam = GameCamera.instance;
            if (cam)
            {
                Vector3 d = cam.transform.position - transform.position;
                d.y = 0f;
                // Skips turning when the camera is almost straight above, where the flattened
                // direction is near zero.
                if (d.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(d);
            }
            // Grows over the first 15% of life, overshooting to 1.2, holds at 1, then shrinks to 0
            // over the last 25%; at k=0.875 it is 0.5, before the 1.3 factor.
            float scale = k < 0.15f ? Mathf.SmoothStep(0f, 1.2f, k / 0.15f)
                : k > 0.75f ? Mathf.Lerp(1f, 0f, (k - 0.75f) / 0.25f)
                : 1f;
            transform.localScale = Vector3.one * scale * 1.3f;
        }

        private void LateUpdate()
        {
            m_t += Time.deltaTime;
            float k = m_t / m_life;
            if (k >= 1f) { Destroy(gameObject); return; }
            Place(k);
        }
    }
}
