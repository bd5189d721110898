/*
 * Lists the selectable languages, numbered from 1, so the default zero matches none.
 */
using Newtonsoft.Json;

namespace itoken.Model
{
    public enum Langauge
    {
        English = 1,
        TChinese = 2,
        SChinese = 3
    }
}
