/*
 * Draws range spheres by reusing a growing list of GameObjects, each with its own material, all
 * sharing one generated unit-sphere mesh. Each frame must call BeginFrame, then Place once per
 * range, then EndFrame. BeginFrame resets the count of used spheres and rebuilds the shared mesh
 * only when the resolution changes. Place takes the next sphere in order and creates one when the
 * list runs out, and EndFrame hides every sphere past the count. Spheres are never removed between
 * frames, so the list only grows to the largest count seen, until Dispose destroys the spheres,
 * their materials and the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RangeOverlay
{
    /// <summary>
    /// 范围球对象池：每帧按需取出半透明球体，本帧没用到的隐藏起来留待复用。
    /// 球体网格在代码中生成，不依赖任何资源；精细度变化时下一帧就换上新网格。
    /// </summary>
    internal sealed class RangeSpherePool
    {
        private readonly Transform _root;
        private readonly List<GameObject> _spheres = new List<GameObject>();
        /// <summary>
        /// Kept index for index with _spheres, so sphere i always uses _materials[i]; Place and
        /// Dispose rely on this pairing.
        /// </summary>
        private readonly List<Material> _materials = new List<Material>();
        private Mesh _mesh;
        private int _resolution;
        /// <summary>
        /// Spheres placed so far in this frame; they are the first ones in the list.
        /// </summary>
        private int _used;

        internal RangeSpherePool(Transform root)
        {
            _root = root;
        }

        internal void BeginFrame(int resolution)
        {
            _used = 0;
            // The null check makes the first call build the mesh, whatever resolution is passed.
            if (_mesh != null && resolution == _resolution)
            {
                return;
            }

            Mesh old = _mesh;
            _resolution = resolution;
            _mesh = BuildSphereMesh(resolution);
            // Every existing sphere, shown or hidden, is pointed at the new mesh before the old
            // mesh is destroyed, so none is left holding a destroyed mesh.
            for (int i = 0; i < _spheres.Count; i++)
            {
                _spheres[i].GetComponent<MeshFilter>().sharedMesh = _mesh;
            }
            if (old != null)
            {
                Object.Destroy(old);
            }
        }

        internal void Place(Vector3 center, float radius, Color color)
        {
            // _used never exceeds the count, so equality means every existing sphere is already
            // taken this frame, and exactly one new sphere is added.
            if (_used == _spheres.Count)
            {
                CreateSphere();
            }

            GameObject sphere = _spheres[_used];
            // Each sphere has its own material, so setting the colour here never changes other
            // spheres.
            _materials[_used].color = color;
            _used++;
            sphere.transform.position = center;
            // The mesh has radius 1, so the scale is the radius itself.
            sphere.transform.localScale = new Vector3(radius, radius, radius);
            sphere.SetActive(true);
        }

        internal void EndFrame()
        {
            // Hidden spheres keep their last position, scale and colour until Place reuses them.
            for (int i = _used; i < _spheres.Count; i++)
            {
                _spheres[i].SetActive(false);
            }
        }

        internal void Dispose()
        {
            for (int i = 0; i < _spheres.Count; i++)
            {
                Object.Destroy(_spheres[i]);
                Object.Destroy(_materials[i]);
            }
            _spheres.Clear();
            _materials.Clear();
            if (_mesh != null)
            {
                Object.Destroy(_mesh);
                _mesh = null;
            }
        }

        private void CreateSphere()
        {
            var sphere = new GameObject("RangeOverlay_Sphere");
            // HideAndDontSave keeps the sphere out of the hierarchy view and out of saved scenes.
            sphere.hideFlags = HideFlags.HideAndDontSave;
            // The sphere is parented under the root, so destroying the root also destroys the
            // spheres.
            sphere.transform.SetParent(_root, false);
            sphere.AddComponent<MeshFilter>().sharedMesh = _mesh;
            // Sprites/Default blends by alpha and draws both faces, so a sphere stays visible from
            // inside its range too.
            var material = new Material(Shader.Find("Sprites/Default"));
            sphere.AddComponent<MeshRenderer>().sharedMaterial = material;
            _spheres.Add(sphere);
            _materials.Add(material);
        }

        /// <summary>
        /// A unit sphere of latitude rings and longitude segments: 8, 16 or 24 rings for resolution
        /// 1, 2 or 3, and twice as many segments.
        /// </summary>
        private static Mesh BuildSphereMesh(int resolution)
        {
            int rings = 8 * resolution;
            int segments = 2 * rings;
            // One extra ring and one extra segment repeat the poles and the seam, so resolution 1
            // gives 9 × 17 = 153 vertices.
            var vertices = new Vector3[(rings + 1) * (segments + 1)];
            for (int r = 0, v = 0; r <= rings; r++)
            {
                float theta = MathF.PI * r / rings;
                for (int s = 0; s <= segments; s++, v++)
                {
                    float phi = 2f * MathF.PI * s / segments;
                    // theta runs from the top pole (y = 1) at r = 0 to the bottom pole at r =
                    // rings, and phi goes once around.
                    vertices[v] = new Vector3(MathF.Sin(theta) * MathF.Cos(phi), MathF.Cos(theta), MathF.Sin(theta) * MathF.Sin(phi));
                }
            }

            var triangles = new int[rings * segments * 6];
            for (int r = 0, t = 0; r < rings; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    // a is vertex s of ring r, and b is the same vertex one ring lower; the two
                    // triangles cover the quad between a, a+1, b and b+1.
                    int a = r * (segments + 1) + s;
                    int b = a + segments + 1;
                    triangles[t++] = a;
                    triangles[t++] = a + 1;
                    triangles[t++] = b;
                    triangles[t++] = b;
                    triangles[t++] = a + 1;
                    triangles[t++] = b + 1;
                }
            }

            var mesh = new Mesh { name = "RangeOverlay_SphereMesh" };
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            return mesh;
        }
    }
}
