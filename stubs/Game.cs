// Stand-in for the game's own types, with only the members that the plugin reads. A scene is built
// from them by the host program (the example or a test).
using UnityEngine;

public sealed class CharacterData
{
    public Item currentItem;
}

public sealed class Character : MonoBehaviour
{
    public static Character localCharacter;
    public CharacterData data = new CharacterData();
}

public sealed class Item : MonoBehaviour
{
    /// <summary>The character carrying this item, in hand or in a pocket; null on the ground.</summary>
    public Character holderCharacter;
}

/// <summary>A zone safe from the gloom; its object is under an item, a campfire or a bell tower.</summary>
public sealed class GloomSafeZone : MonoBehaviour
{
    public float radius;
}

public sealed class Campfire : MonoBehaviour
{
}

public sealed class MassAffliction
{
    public float radius;
}

public sealed class MagicBugle : MonoBehaviour
{
    public MassAffliction massAffliction;
}

public class ItemActionBase : MonoBehaviour
{
}

/// <summary>An item action that applies its affliction when the item is used.</summary>
public sealed class Action_ApplyAffliction : ItemActionBase
{
    public Peak.Affliction affliction;
}

namespace Peak
{
    public abstract class Affliction
    {
    }

    public sealed class Affliction_MassSuperJump : Affliction
    {
        public float radius;
    }

    public sealed class Affliction_RadiateInfiniteStam : Affliction
    {
        public float radius;
    }
}
