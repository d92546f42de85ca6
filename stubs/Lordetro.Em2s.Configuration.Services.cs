// Stand-in for the Influx host (not the real one): the form metadata service, which records the fields shown.
using System.Linq.Expressions;

namespace Lordetro.Em2s.Configuration.Services;

public enum AllFieldsBehavior { ExcludeAll }

public interface IFormMetadataBuilder
{
    void Configure(IFormMetadataService service);
}

public interface IFormMetadataService
{
    FormTypeMetadata<T> ForType<T>(AllFieldsBehavior behavior);
}

public class FormMetadataService : IFormMetadataService
{
    /// <summary>The fields shown, by type.</summary>
    public Dictionary<Type, List<string>> Fields { get; } = new();

    public FormTypeMetadata<T> ForType<T>(AllFieldsBehavior behavior) => new(Fields[typeof(T)] = new List<string>());
}

public class FormTypeMetadata<T>(List<string> fields)
{
    public FormTypeMetadata<T> Show(Expression<Func<T, object>> field)
    {
        // a value type member comes in boxed, inside a conversion
        var body = field.Body is UnaryExpression conversion ? conversion.Operand : field.Body;
        fields.Add(((MemberExpression)body).Member.Name);
        return this;
    }
}
