/*
 * Exposes the grid position of a node that conveyor movement code can query.
 */
namespace Infrastructure
{
    public interface IConveyorMoveNode 
    {
        GridPosition NodePosition { get; }
    }
}
