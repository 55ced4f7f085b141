/*
 * Builds a JSON object step by step: Set adds key/value pairs to a JsonModel hash table, and
 * ToString serializes it with Newtonsoft.Json.
 */
using Newtonsoft.Json;
namespace Velvara.Common
{
    public  class Json
    {
        private JsonModel _Json  ;

        public Json()
        {
            _Json  =new JsonModel (); 
        }
        public Json(JsonModel js)
        {
            _Json = js; 
        }

        public void Set(object Key, object Val)
        {
            // Hashtable.Add throws on a duplicate key.
            _Json.Add(Key, Val); 
        }
        public void Clear()
        {
            _Json.Clear(); 
        }
        public override string ToString()
        {
           
           return JsonConvert.SerializeObject(_Json);  
        }

    }
}
