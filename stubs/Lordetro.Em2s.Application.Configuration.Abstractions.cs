// Stand-in for the Influx host (not the real one): the settings an entity type may have attached.
namespace Lordetro.Em2s.Application.Configuration.Abstractions;

public record AttachedSettingRegistration(string Name, Type EntityType, Type SettingType);

public interface IConfigurationComposer
{
    void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> registrations);
}

public class ConfigurationComposer : IConfigurationComposer
{
    public List<AttachedSettingRegistration> Registrations { get; } = new();

    public void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> registrations)
        => Registrations.AddRange(registrations);
}
