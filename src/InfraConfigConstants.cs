/*
 * Holds the property names that configuration entries use for class, tags and instance and type
 * components.
 */
namespace Infrastructure
{
    public static class InfraConfigConstants
    {
        public static readonly string PropertyClass = "class";
        public static readonly string PropertyTags = "tags";
        public static readonly string PropertyInstanceComponents = "instancecomponents";
        public static readonly string PropertyTypeComponents = "typecomponents";
    }
}
