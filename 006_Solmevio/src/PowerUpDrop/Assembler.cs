/*
 * Builds a complete drop by taking an empty package from PackageProvider and filling its Content
 * from ContentProvider; both providers must be set before MakeInstance is called.
 */
using UnityEngine;

namespace PowerUpDrop
{
    public class Assembler : DropSystem.IAssembler<DropSystem.IDrop<IEffect>, IEffect>, DropSystem.IAssembler<IEffect>
    {
        public DropSystem.IDropProvider<IEffect> PackageProvider { get; set; }
        public DropSystem.IContentProvider<IEffect> ContentProvider { get; set; }

        public DropSystem.IDrop<IEffect> MakeInstance()
        {
            DropSystem.IDrop<IEffect> drop = PackageProvider.MakeInstance();
            drop.Content = ContentProvider.MakeInstance();
            return drop;
        }
    }
}
