/*
 * Pulls a ring of sprites in to the host's center while fading them in, then destroys the host.
 * StartEffect builds the bits from the fields, and Update idles until bits exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldaRa
{
    public class TimeStop_ChargeInwardSR : MonoBehaviour
    {
        public Sprite sprite;
        public float radius       = 4f;
        public int   count        = 220;
        public float duration     = 1f;
        public float size         = 0.22f;
        public int   sortingOrder = 9;
        private readonly List<Transform>      _bits = new List<Transform>();
        private readonly List<SpriteRenderer> _srs  = new List<SpriteRenderer>();
    private float _t;

    public void StartEffect()
    {
        if (sprite == null) return;
        for (int i = 0; i < count; i++)
        {
            // Evenly spaced angles with up to ±0.07 radians of jitter; 220 bits sit about 0.0286
            // radians apart.
            float ang = ((float)i / count) * Mathf.PI * 2f + Random.Range(-0.07f, 0.07f);
            var dir  = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
            var from = dir * radius;

            var bit = new GameObject("TS_ChargeBit");
            bit.transform.SetParent(transform, false);
            bit.transform.localPosition = from;
            bit.transform.localScale    = Vector3.one * size;

            var sr = bit.AddComponent<SpriteRenderer>();
            sr.sprite = sprite; sr.color = new Color(1, 1, 1, 0); sr.sortingOrder = sortingOrder;

            _bits.Add(bit.transform); _srs.Add(sr);
        }
    }

    void Update()
    {
        if (_bits.Count == 0) return;

        _t += Time.deltaTime;
        // The Max keeps a zero duration from dividing by zero; u then reaches 1 on the first
        // frame.
        float u = Mathf.Clamp01(_t / Mathf.Max(0.0001f, duration));
        // At half the duration this factor is 0.5, so with a radius of 4 the bits sit 2 units out.
        float scale = 1f - Mathf.SmoothStep(0f, 1f, u);

        // Alpha reaches full opacity at about 77% of the duration.
        float a = Mathf.SmoothStep(0f, 1f, Mathf.Min(u * 1.3f, 1f));

        for (int i = 0; i < _bits.Count; i++)
        {
            var t = _bits[i];
            if (t == null) continue;
            // Only the direction is kept, so each bit stays on its own ray.
            t.localPosition = t.localPosition.normalized * radius * scale;
            var sr = _srs[i];
            if (sr != null) { var c = sr.color; c.a = a; sr.color = c; }
        }

        if (_t >= duration) Destroy(gameObject);
    }
}
}
