using System.Collections.Generic;
using UnityEngine;

namespace TallaTro.Chest
{
    /// <summary>
    /// The sorting chest as a piece on the hammer: a copy of the BasePrefab under a prefab name of
    /// its own, with its own size, name and cost. Made once a world is up, put back on the build
    /// table whenever it is missing there, and forgotten with the world. Also draws a chest's reach
    /// while ShowRange is on and the player stands near it.
    /// </summary>
    internal static class SortingChestPiece
    {
        public const string PrefabName = "TallaTro_SortingChest";
        private const string RangeName = "TallaTro_Range";
        private const int RangeSegments = 48;

        private static readonly List<Container> Hubs = new List<Container>();
        private static GameObject _holder;
        private static GameObject _prefab;
        private static string _missingBase;

        /// <summary>
        /// Called again and again. It does nothing until both ZNetScene and ObjectDB exist, and
        /// while Make fails it is tried anew on every call.
        /// </summary>
        public static void Tick()
        {
            if (ZNetScene.instance == null || ObjectDB.instance == null) return;
            if (_prefab == null && !Make()) return;

            // Named again every time, so a change of language reaches the build menu.
            string name = Texts.Get("piece.name");
            _prefab.GetComponent<Container>().m_name = name;
            Piece piece = _prefab.GetComponent<Piece>();
            piece.m_name = name;
            piece.m_description = Texts.Get("piece.description");

            GameObject hammer = ObjectDB.instance.GetItemPrefab("Hammer");
            PieceTable table = hammer != null ? hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces : null;
            // Added only when absent, so repeated calls never list it twice, and a table that has
            // lost it gets it back.
            if (table != null && !table.m_pieces.Contains(_prefab)) table.m_pieces.Add(_prefab);

            ShowRanges();
        }

        /// <summary>True for exactly the containers that are this piece.</summary>
        public static bool IsOurs(Container container)
        {
            // Decided by prefab name alone. The component is an ordinary Container copied from the
            // base prefab.
            return container != null && Utils.GetPrefabName(container.gameObject) == PrefabName;
        }

        /// <summary>Forgets the world just left, so the next one makes the piece again.</summary>
        public static void Reset()
        {
            // Destroying the holder also destroys the prefab copy beneath it.
            if (_holder != null) Object.Destroy(_holder);
            _holder = null;
            _prefab = null;
            _missingBase = null;
        }

        private static bool Make()
        {
            string baseName = ModConfig.BasePrefab.Value;
            GameObject source = ZNetScene.instance.GetPrefab(baseName);
            if (source == null || source.GetComponent<Container>() == null || source.GetComponent<Piece>() == null)
            {
                // Once per name, not every check.
                if (_missingBase != baseName)
                {
                    _missingBase = baseName;
                    TallaTroPlugin.Log.LogError("BasePrefab '" + baseName + "' is no chest the game knows; no sorting chest is built.");
                }
                return false;
            }

            // Copied under an inactive holder, so the copy never wakes up as a chest in the world.
            _holder = new GameObject("TallaTro_Prefabs");
            _holder.SetActive(false);
            _prefab = Object.Instantiate(source, _holder.transform, false);
            _prefab.name = PrefabName;

            Container container = _prefab.GetComponent<Container>();
            // Width and Height are read only here, so a changed size shows on the piece made for
            // the next world, not on the current one.
            container.m_width = ModConfig.Width.Value;
            container.m_height = ModConfig.Height.Value;

            GameObject wood = ObjectDB.instance.GetItemPrefab("Wood");
            _prefab.GetComponent<Piece>().m_resources = new[]
            {
                new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = ModConfig.Cost.Value, m_recover = true },
            };

            ZNetScene.instance.m_prefabs.Add(_prefab);
            // Keyed by the name's stable hash, the key the game uses for prefab lookups, so a
            // lookup by this name finds the copy.
            ZNetScene.instance.m_namedPrefabs[PrefabName.GetStableHashCode()] = _prefab;
            return true;
        }

        /// <summary>The reach of each sorting chest the player stands near, as three circles, one in
        /// each plane: the reach is a sphere.</summary>
        private static void ShowRanges()
        {
            ContainerRegistry.Hubs(Hubs);
            Player player = Player.m_localPlayer;
            float radius = ModConfig.Radius.Value;
            for (int i = 0; i < Hubs.Count; i++)
            {
                Transform hub = Hubs[i].transform;
                // One Radius serves both as the reach and as the distance at which the circles
                // appear. With ShowRange off, every set is hidden.
                bool near = ModConfig.ShowRange.Value && player != null
                    && Vector3.Distance(player.transform.position, hub.position) <= radius;
                Transform range = hub.Find(RangeName);
                if (range == null)
                {
                    // Circles are made the first time a player comes near, and are kept from then
                    // on.
                    if (!near) continue;
                    range = new GameObject(RangeName).transform;
                    range.SetParent(hub, false);
                    for (int plane = 0; plane < 3; plane++)
                    {
                        var circle = new GameObject(RangeName + plane);
                        circle.transform.SetParent(range, false);
                        LineRenderer line = circle.AddComponent<LineRenderer>();
                        line.material = new Material(Shader.Find("Sprites/Default"));
                        line.widthMultiplier = 0.05f;
                        // Points are local to the hub, so the circles move with the chest.
                        line.useWorldSpace = false;
                        line.loop = true;
                        line.positionCount = RangeSegments;
                    }
                }

                // Hidden rather than destroyed, so they are reused when the player returns.
                range.gameObject.SetActive(near);
                if (!near) continue;
                // Positions are set on every call, so a changed Radius shows at once. Passing true
                // includes the circles while they are inactive.
                LineRenderer[] lines = range.GetComponentsInChildren<LineRenderer>(true);
                for (int plane = 0; plane < lines.Length; plane++)
                    lines[plane].SetPositions(Circle(plane, radius));
            }
        }

        private static Vector3[] Circle(int plane, float radius)
        {
            var points = new Vector3[RangeSegments];
            for (int i = 0; i < RangeSegments; i++)
            {
                // With 48 segments, each step is 7.5 degrees. For example, i = 12 is a quarter
                // turn, giving (0, radius) in the plane's two axes.
                float angle = 2f * Mathf.PI * i / RangeSegments;
                float u = Mathf.Cos(angle) * radius;
                float v = Mathf.Sin(angle) * radius;
                // Plane 0 stands upright along X and Y, plane 1 lies flat on X and Z, and plane 2
                // stands upright along Y and Z.
                points[i] = plane == 0 ? new Vector3(u, v, 0f) : plane == 1 ? new Vector3(u, 0f, v) : new Vector3(0f, u, v);
            }
            return points;
        }
    }
}
