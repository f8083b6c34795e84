/*
 * Gives the base action glyph the names of the UIAction enum as the list of actions it can show.
 */
using System;

namespace Valrovel.View
{
    public class AstroActionGlyph : UIActionGlyph
    {
        public override string[] GetActionNames()
        {
            return Enum.GetNames(typeof(UIAction));
        }
    }
}
