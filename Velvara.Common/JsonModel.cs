/*
 * A plain Hashtable under its own name, serialized as a JSON object.
 */
using System.Collections; 
namespace Velvara.Common
{
  public class JsonModel:Hashtable
    {
    }
}
