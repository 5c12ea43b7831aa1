/*
 * Game entity that also keeps a TypeBase, exposed read-only through Type.
 */
namespace Infrastructure
{
    public class TypeEntity : GameEntity
    {
        private TypeBase type;
        public TypeBase Type => type;
        
        public TypeEntity(GameEntityState state, TypeBase type) : base(state)
        {
            this.type = type;
        }
    }
}
