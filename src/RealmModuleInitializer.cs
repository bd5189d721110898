/*
 * Registers AccountRealm as a default Realm schema type through a module initializer, which runs
 * when the module loads.
 */
using Realms;
using Realms.Schema;
using System.Runtime.CompilerServices;

internal class RealmModuleInitializer
{
    [Preserve]
    [ModuleInitializer]
    public static void Initialize()
    {
        RealmSchema.AddDefaultTypes(new[] { typeof(itoken.Model.AccountRealm) });
    }
}
