/*
 * Declares small capability interfaces for a debug name, world and grid positions, distance
 * queries, icons, a grid rectangle, tags, a type, a string key, map bounds, slab text and an
 * update event. Each declares only members, so callers can depend on one capability without
 * knowing the concrete type that provides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public interface IHasDebugName
    {
        string DebugName { get; }
    }

    public interface IHasDistanceCalc
    {
        WorldPosition CenterPosition { get; }

        /// <summary>
        /// Squared distances can be compared directly to rank nearness without taking a square
        /// root.
        /// </summary>
        float GetDistanceSquared(WorldPosition pos);
        float GetDistanceSquared(IHasDistanceCalc other);
        WorldPosition GetClosestWorldPoint(WorldPosition pos);
    }

    public interface IHasGridPosition
    {
        GridPosition GridPosition { get; }
    }

    public interface IHasIcon
    {
        Sprite Icon { get; }
    }

    public interface IHasLevelIcon
    {
        Sprite LevelIcon { get; }
    }

    public interface IHasRect
    {
        GridPosition BotLeft { get; }
        GridPosition TopRight { get; }
    }

    public interface IHasTags
    {
        HashSet<string> Tags { get; }

        bool HasTag(string tag);
    }

    public interface IHasType
    {
        TypeBase TypeBase { get; }
    }

    public interface IHasWorldPosition
    {
        WorldPosition WorldPosition { get; }
    }

    public interface IIdentifiable
    {
        string Key { get; }
    }

    public interface IMapInstance
    {
        GridPosition Size { get; }

        bool IsInBounds(GridPosition pos);

        bool IsInBounds(int x, int y);
    }

    /// <summary>
    /// Inherits Key from IIdentifiable, so every text slab content also carries a string key.
    /// </summary>
    public interface ITextSlabContent : IIdentifiable
    {
        string TextSlabText { get; }
        string TextSlabHover { get; }
    }

    public interface IUpdating
    {
        event Action onUpdated;
    }
}
