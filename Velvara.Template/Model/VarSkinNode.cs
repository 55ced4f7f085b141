/*
 * A skin node that only forwards its name to ExtSkinNode.
 */
using Velvara.Common;
using Velvara.Model;
using Velvara.Data;
namespace Velvara.Template.Model
{
    public class VarSkinNode : ExtSkinNode
    {
        public VarSkinNode(string name) : base(name)
        { 
        }
    }
}
