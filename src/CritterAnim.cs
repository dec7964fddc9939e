/*
 * Animates a critter model in code each frame. It finds named child transforms once, stores their
 * rest poses, and in LateUpdate writes each pose as its rest value plus an offset. The public
 * fields Speed, Sleeping, Sad and Held are set from outside and steer the motion. Hop and Eat
 * start timed one-shot actions. Body squash and tilt, head glances and nose pitch, ear droop and
 * twitch, blinks and foot gait all come from a walk phase, a breath phase and a smoothed sleep
 * blend. Since offsets never build up, Rebuild must run again whenever the hierarchy changes, so
 * the stored rest poses stay correct.
 */
using System;
using UnityEngine;

namespace CozyCritters
{
    internal static class VecExt
    {
        /// <summary>
        /// Zeroes the vertical component to get a horizontal direction; a vector pointing straight
        /// up becomes zero.
        /// </summary>
        public static Vector3 Flat(this Vector3 v) { return new Vector3(v.x, 0f, v.z); }
    }

    public class CritterAnim : MonoBehaviour
    {
        public float Speed;
        public bool Sleeping;
        public bool Sad;
        public bool Held;

        /// <summary>
        /// Rest poses stored by Rebuild; LateUpdate always starts from these, so offsets from
        /// earlier frames never build up.
        /// </summary>
        private Transform m_body, m_head, m_earL, m_earR, m_eyeL, m_eyeR;
        /// <summary>
        /// Index order follows the names in Rebuild (front-left, front-right, back-left,
        /// back-right); gait pairing and sleep tuck both depend on it.
        /// </summary>
        private Transform[] m_feet = new Transform[4];
        private Vector3[] m_footPos = new Vector3[4];
        private Vector3 m_bodyPos, m_headPos, m_bodyScale;
        private Quaternion m_bodyRot, m_headRot, m_earLRot, m_earRRot;
        private Vector3 m_eyeScale;
        private float m_phase, m_breath, m_sleepBlend;
        private float m_blinkT, m_nextBlink, m_earT, m_nextEar;
        /// <summary>
        /// A negative m_hopT means no hop is running; Hop sets it to 0 and LateUpdate counts it up
        /// until it resets to -1.
        /// </summary>
        private float m_hopT = -1f, m_eatT;
        private float m_nextLook;
        private Quaternion m_look = Quaternion.identity, m_lookTarget = Quaternion.identity;
        /// <summary>
        /// Offsets Time.time for the held tilt and the eating nose wiggle, so these differ between
        /// critters.
        /// </summary>
        private float m_seed;

        private void Awake()
        {
            m_seed = UnityEngine.Random.value * 100f;
            Rebuild();
        }

        public void Rebuild()
        {
            m_body = Find("Body");
            m_head = Find("Head");
            m_eyeL = Find("EyeL"); m_eyeR = Find("EyeR");
            m_earL = Find("EarL"); m_earR = Find("EarR");
            // Eyes and ears are moved under the head, keeping their world pose, so head rotation
            // carries them; this runs before their rest rotations are read, so those are relative
            // to the head.
            if (m_head)
                foreach (var t in new[] { m_eyeL, m_eyeR, m_earL, m_earR })
                    if (t && t.parent != m_head) t.SetParent(m_head, true);
            var feetNames = new[] { "FootFL", "FootFR", "FootBL", "FootBR" };
            for (int n = 0; n < 4; n++) { m_feet[n] = Find(feetNames[n]); if (m_feet[n]) m_footPos[n] = m_feet[n].localPosition; }
            if (m_body) { m_bodyPos = m_body.localPosition; m_bodyScale = m_body.localScale; m_bodyRot = m_body.localRotation; }
            if (m_head) { m_headPos = m_head.localPosition; m_headRot = m_head.localRotation; }
            if (m_earL) m_earLRot = m_earL.localRotation;
            if (m_earR) m_earRRot = m_earR.localRotation;
            // Both eyes share one rest scale, taken from the left eye when it exists.
            if (m_eyeL || m_eyeR) m_eyeScale = (m_eyeL ? m_eyeL : m_eyeR).localScale;
        }

        private Transform Find(string n)
        {
            // Searches inactive children too; the first exact name match wins, and null is
            // returned when none exists.
            foreach (var t in GetComponentsInChildren<Transform>(true)) if (t.name == n) return t;
            return null;
        }

        public void Hop() { m_hopT = 0f; }
        public void Eat(float seconds) { m_eatT = seconds; }

        private void LateUpdate()
        {
            // Only body and head are required; missing feet, ears or eyes are skipped one by one
            // below.
            if (!m_body || !m_head) return;
            float dt = Time.deltaTime;
            float t = Time.time + m_seed;

            // The blend moves 1.5 per second, so falling asleep or waking fully takes about 0.67
            // s.
            m_sleepBlend = Mathf.MoveTowards(m_sleepBlend, Sleeping ? 1f : 0f, dt * 1.5f);
            float sl = m_sleepBlend;
            // Speed 0.15 gives moving 0.5; speeds of 0.3 and above give the full gait.
            float moving = Mathf.Clamp01(Speed / 0.3f);

            if (m_eatT > 0f) m_eatT -= dt;

            m_breath += dt * Mathf.Lerp(3.2f, 1.4f, sl);
            float breath = Mathf.Sin(m_breath) * Mathf.Lerp(0.025f, 0.04f, sl);

            // While held, the phase gains 22 rad/s even at zero speed, which keeps the feet
            // paddling.
            m_phase += dt * Mathf.Lerp(0f, 26f, moving) + (Held ? dt * 22f : 0f);
            float bob = Mathf.Abs(Mathf.Sin(m_phase)) * 0.006f * moving;
            float hop = 0f;
            if (m_hopT >= 0f)
            {
                m_hopT += dt;
                // First arc lasts 0.35 s with a 0.045 peak (at 0.175 s); from 0.35 to 0.45 s the
                // value is near zero; a smaller 0.025 arc runs from 0.45 to 0.75 s (at 0.6 s it
                // peaks at 0.025); the hop ends after 0.9 s.
                hop = Mathf.Sin(Mathf.Clamp01(m_hopT / 0.35f) * Mathf.PI) * 0.045f;
                if (m_hopT > 0.9f) m_hopT = -1f;
                else if (m_hopT > 0.45f) hop = Mathf.Sin(Mathf.Clamp01((m_hopT - 0.45f) / 0.3f) * Mathf.PI) * 0.025f;
            }

            // Sleep widens x by 8% and flattens y by 14%; breath adds to y and takes 0.4 times as
            // much from x.
            Vector3 scale = new Vector3(1f + sl * 0.08f - breath * 0.4f, 1f - sl * 0.14f + breath, 1f + sl * 0.04f);
            m_body.localScale = Vector3.Scale(m_bodyScale, scale);
            float tilt = Held ? Mathf.Sin(t * 9f) * 7f : 0f;
            m_body.localRotation = m_bodyRot * Quaternion.Euler(0f, 0f, tilt);
            m_body.localPosition = m_bodyPos + new Vector3(0f, bob + hop - sl * 0.01f, 0f);

            // Picks a new glance every 1.2–4 s; 35% of the time the target is straight ahead.
            if (Time.time > m_nextLook)
            {
                m_nextLook = Time.time + UnityEngine.Random.Range(1.2f, 4f);
                bool still = UnityEngine.Random.value < 0.35f;
                m_lookTarget = still ? Quaternion.identity : Quaternion.Euler(UnityEngine.Random.Range(-12f, 8f), UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(-10f, 10f));
            }
            m_look = Quaternion.Slerp(m_look, m_lookTarget, dt * 5f);

            float nose = 0f;
            if (m_eatT > 0f) nose = 18f + Mathf.Sin(t * 22f) * 6f;
            if (Sad) nose += 10f;
            // At full sleep the nose pitch becomes 16 degrees, whatever the eating or sad values
            // were.
            nose = Mathf.Lerp(nose, 16f, sl);

            // Glances fade out with sleep, with movement (at most 60% at full speed) and
            // completely while eating.
            Quaternion look = Quaternion.Slerp(m_look, Quaternion.identity, Mathf.Max(sl, moving * 0.6f, m_eatT > 0f ? 1 : 0));
            m_head.localRotation = m_headRot * look * Quaternion.Euler(nose, 0f, 0f);
            m_head.localPosition = m_headPos + new Vector3(0f, bob * 0.7f + hop - sl * 0.025f + breath * 0.01f, 0f);

            if (Time.time > m_nextEar)
            {
                m_nextEar = Time.time + UnityEngine.Random.Range(2f, 6f);
                // Each twitch lasts 0.25 s, during which sin(earT*40) runs about 1.6 cycles at 12
                // degrees amplitude.
                m_earT = 0.25f;
            }
            float twitch = m_earT > 0f ? Mathf.Sin(m_earT * 40f) * 12f : 0f;
            m_earT -= dt;
            // Sad adds 30 degrees of droop and full sleep 25; ears lift 15 degrees while hop is
            // above zero. The ears use opposite z signs to mirror, and the right ear gets half the
            // twitch.
            float earDown = (Sad ? 30f : 0f) + sl * 25f - (hop > 0f ? 15f : 0f);
            if (m_earL) m_earL.localRotation = m_earLRot * Quaternion.Euler(-earDown * 0.4f, 0f, -earDown + twitch);
            if (m_earR) m_earR.localRotation = m_earRRot * Quaternion.Euler(-earDown * 0.4f, 0f, earDown - twitch * 0.5f);

            if (Time.time > m_nextBlink)
            {
                m_nextBlink = Time.time + UnityEngine.Random.Range(2.5f, 6f);
                m_blinkT = 0.14f;
            }
            m_blinkT -= dt;
            // A blink squashes the eyes to 12% height for 0.14 s; sleep can close them to 8%, and
            // a hop caps them at 35%.
            float eyeY = m_blinkT > 0f ? 0.12f : 1f;
            eyeY = Mathf.Min(eyeY, Mathf.Lerp(1f, 0.08f, sl));
            if (m_hopT >= 0f) eyeY = Mathf.Min(eyeY, 0.35f);
            Vector3 es = new Vector3(m_eyeScale.x, m_eyeScale.y * eyeY, m_eyeScale.z);
            if (m_eyeL) m_eyeL.localScale = es;
            if (m_eyeR) m_eyeR.localScale = es;

            for (int n = 0; n < 4; n++)
            {
                if (!m_feet[n]) continue;
                // Feet 0 and 3 (front-left, back-right) share a phase, and the other diagonal is
                // half a cycle behind.
                float ph = m_phase + ((n == 0 || n == 3) ? 0f : Mathf.PI);
                float z = Held ? 1.2f : moving;
                // Lift uses only the positive half of the sine, so feet never sink below rest;
                // when held, y is replaced by the full sine and the stride is scaled by 1.2.
                Vector3 off = new Vector3(0f, Mathf.Max(0f, Mathf.Sin(ph)) * 0.012f * z, Mathf.Cos(ph) * 0.018f * z);
                if (Held) off.y = Mathf.Sin(ph) * 0.01f;
                // When asleep, front feet (indices 0 and 1) tuck back 0.015, back feet tuck
                // forward 0.015, and all rise 0.008.
                Vector3 tuck = new Vector3(0f, 0.008f, n < 2 ? -0.015f : 0.015f) * sl;
                m_feet[n].localPosition = m_footPos[n] + off + tuck;
            }
        }
    }
}
