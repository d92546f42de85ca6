// Stand-in for the Influx host (not the real one): module dependencies.
namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ModuleDependencyAttribute(Type moduleType) : Attribute
{
    public Type ModuleType => moduleType;
}
