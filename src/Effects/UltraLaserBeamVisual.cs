/*
 * Draws a short-lived laser blast. Spawn creates a standalone object, and Initialize builds three
 * overlapping line renderers from start to end, plus a ring around the end point when the blast
 * hit a wall. Each frame, Update advances a timer over 0.44 seconds, briefly widens and then
 * narrows the beams, fades their colors and grows the ring. The object destroys itself when the
 * timer runs out. Spawn returns nothing, so the visual runs entirely on its own timer.
 */
using UnityEngine;
using Photon.Pun;

namespace ChaosRuPack.Effects
{
    public class UltraLaserBeamVisual : MonoBehaviour
    {
        /// <summary>
        /// Three stacked layers span the same start and end points; Update rewrites their widths
        /// and colors every frame.
        /// </summary>
        private LineRenderer _outerBeam;
        private LineRenderer _midBeam;
        private LineRenderer _coreBeam;
        /// <summary>
        /// Created only when Initialize receives hitWall as true; otherwise it stays null and
        /// Update skips the ring.
        /// </summary>
        private LineRenderer _shockwaveRing;

        private Vector3 _impactPoint;
        private float _baseWidth;
        private bool _hasShockwave;
        private float _maxShockwaveRadius;

        /// <summary>
        /// Advanced by TimeHandler.deltaTime, so the animation follows that clock. Duration is the
        /// whole life in seconds.
        /// </summary>
        private float _elapsed = 0f;
        private const float Duration = 0.44f;

        public static void Spawn(Vector3 start, Vector3 end, float width, bool hitWall, float explosionRadius)
        {
            GameObject go = new GameObject("UltraLaserBlastVisual");
            UltraLaserBeamVisual vis = go.AddComponent<UltraLaserBeamVisual>();
            // Initialize runs right after AddComponent and before the component's first Update, so
            // every field is set when the animation starts.
            vis.Initialize(start, end, width, hitWall, explosionRadius);
        }

        private void Initialize(Vector3 start, Vector3 end, float width, bool hitWall, float explosionRadius)
        {
            _impactPoint = end;
            _baseWidth = width;
            _hasShockwave = hitWall;
            _maxShockwaveRadius = explosionRadius;

            Material blueMat = UltraLaserEffect.GetBeamMaterial();

            // The layers use 1.35, 0.85 and 0.42 times the given width. Their sorting orders rise
            // from 260 to 262, so the thin bright core draws over the wider aura.
            _outerBeam = CreateLine("OuterAura", blueMat, start, end, width * 1.35f, new Color(0.1f, 0.65f, 1f, 0.55f), 260);
            _midBeam = CreateLine("MidPlasma", blueMat, start, end, width * 0.85f, new Color(0.35f, 0.95f, 1f, 0.9f), 261);
            _coreBeam = CreateLine("InnerCore", blueMat, start, end, width * 0.42f, new Color(1f, 1f, 0.95f, 1f), 262);

            if (_hasShockwave)
            {
                GameObject shockObj = new GameObject("WallShockwaveRing");
                shockObj.transform.SetParent(transform, false);
                _shockwaveRing = shockObj.AddComponent<LineRenderer>();
                _shockwaveRing.material = blueMat;
                _shockwaveRing.loop = true;
                _shockwaveRing.useWorldSpace = true;
                // Holds 36 evenly spaced points on a closed circle; Update fills in their
                // positions.
                _shockwaveRing.positionCount = 36;
                _shockwaveRing.sortingOrder = 263;
            }
        }

        private LineRenderer CreateLine(string name, Material mat, Vector3 start, Vector3 end, float width, Color color, int sortOrder)
        {
            GameObject go = new GameObject(name);
            // Each layer is parented to the blast object, so destroying it removes every layer.
            // useWorldSpace keeps the points at the given world positions regardless of the
            // parent.
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.material = mat;
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.SetPosition(0, start);
            lr.SetPosition(1, end);
            lr.startWidth = width;
            lr.endWidth = width;
            lr.startColor = color;
            lr.endColor = color;
            lr.numCapVertices = 0;
            lr.sortingOrder = sortOrder;
            return lr;
        }

        private void Update()
        {
            _elapsed += TimeHandler.deltaTime;
            // t runs from 0 to 1 across Duration, and fade is its complement, so alpha reaches
            // zero at the end.
            float t = Mathf.Clamp01(_elapsed / Duration);
            float fade = 1f - t;

            // Width envelope: over the first 15% of the life it grows from 0.6 to 1.2, then
            // shrinks to 0.05. For example, t = 0.075 gives Lerp(0.6, 1.2, 0.5) = 0.9, and t =
            // 0.575 gives Lerp(1.2, 0.05, 0.5) = 0.625.
            float expand = t < 0.15f 
                ? Mathf.Lerp(0.6f, 1.2f, t / 0.15f) 
                : Mathf.Lerp(1.2f, 0.05f, (t - 0.15f) / 0.85f);

            if (_outerBeam != null)
            {
                _outerBeam.startWidth = _baseWidth * 1.35f * expand;
                _outerBeam.endWidth = _outerBeam.startWidth;
                // Update sets its own colors each frame and replaces the ones given in Initialize;
                // only alpha changes over time.
                Color c = new Color(0.15f, 0.55f, 1f, 0.65f * fade);
                _outerBeam.startColor = c;
                _outerBeam.endColor = c;
            }
            if (_midBeam != null)
            {
                _midBeam.startWidth = _baseWidth * 0.85f * expand;
                _midBeam.endWidth = _midBeam.startWidth;
                Color c = new Color(0.45f, 0.95f, 1f, 0.9f * fade);
                _midBeam.startColor = c;
                _midBeam.endColor = c;
            }
            if (_coreBeam != null)
            {
                _coreBeam.startWidth = _baseWidth * 0.42f * expand;
                _coreBeam.endWidth = _coreBeam.startWidth;
                Color c = new Color(1f, 1f, 0.9f, 1f * fade);
                _coreBeam.startColor = c;
                _coreBeam.endColor = c;
            }

            if (_hasShockwave && _shockwaveRing != null)
            {
                // The square root of t makes the ring expand fast early: at t = 0.25 it is already
                // halfway from 0.15 to the explosion radius. The stroke starts at 0.35 of the beam
                // width, held between 0.12 and 0.55, and thins to 0.02.
                float radius = Mathf.Lerp(0.15f, _maxShockwaveRadius, Mathf.Sqrt(t));
                float ringWidth = Mathf.Lerp(Mathf.Clamp(_baseWidth * 0.35f, 0.12f, 0.55f), 0.02f, t);
                _shockwaveRing.startWidth = ringWidth;
                _shockwaveRing.endWidth = ringWidth;
                Color c = new Color(1f, 0.85f, 0.35f, 0.9f * fade);
                _shockwaveRing.startColor = c;
                _shockwaveRing.endColor = c;
                
                int segments = _shockwaveRing.positionCount;
                for (int i = 0; i < segments; i++)
                {
                    // Points lie in the XY plane around the impact point with a z offset of zero.
                    float angle = ((float)i / segments) * Mathf.PI * 2f;
                    _shockwaveRing.SetPosition(i, _impactPoint + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
                }
            }

            if (_elapsed >= Duration)
            {
                // Destroying the root also removes the child line renderers created in Initialize.
                Destroy(gameObject);
            }
        }
    }
}
