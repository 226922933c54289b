/*
 * Defines integer slot codes and converts them to and from display text. ToString maps each named
 * code to its name, Default to an empty string, and any other code to its digits. ToShortString
 * abbreviates Starboard and Vertical and defers to ToString otherwise. FromString maps names back,
 * accepting both long and short forms. A round trip is not exact: None, unknown names and digit
 * strings all come back as Default.
 */
namespace ELREVEX.Infrastructure.Mag
{
    public static class SlotId
    {
        /// <summary>
        /// The codes are not contiguous: 13 is unassigned, Middle is 14, and F resumes at 15.
        /// </summary>
        public const int None       = -1;
        public const int Default    = 0; 
        public const int Starboard  = 1; 
        public const int Port       = 2; 
        public const int Fore       = 3; 
        public const int Aft        = 4; 
        public const int Vertical   = 5; 
        public const int Top        = 6; 
        public const int Bottom     = 7;
        public const int Middle     = 14;
        public const int A          = 8; 
        public const int B          = 9; 
        public const int C          = 10; 
        public const int D          = 11; 
        public const int E          = 12;
        public const int F          = 15;
        public const int G          = 16;
        public const int H          = 17;
        public const int I          = 18;
        public const int J          = 19;

        public static string ToShortString(int slotId)
        {
            // For example, 1 gives "Starb", 5 gives "Vert", and 2 falls through to "Port".
            return slotId switch
            {
                Starboard => "Starb",
                Vertical => "Vert",
                _ => ToString(slotId)
            };
        }
        
        public static string ToString(int slotId)
        {
            return slotId switch
            {
                None => "None",
                Default => "",
                Starboard => "Starboard",
                Port => "Port",
                Fore => "Fore",
                Aft => "Aft",
                Vertical => "Vertical",
                Top => "Top",
                Bottom => "Bottom",
                A => "A",
                B => "B",
                C => "C",
                D => "D",
                E => "E",
                F => "F",
                G => "G",
                H => "H",
                I => "I",
                J => "J",
                Middle => "Middle",
                _ => slotId.ToString()
            };
        }

        public static int FromString(string slotName)
        {
            // Matching is case-sensitive, so "port", "None", "" and "13" all yield Default (0).
            return slotName switch
            {
                "Starboard" or "Starb" => Starboard,
                "Port" => Port,
                "Fore" => Fore,
                "Aft" => Aft,
                "Vertical" or "Vert" => Vertical,
                "Top" => Top,
                "Bottom" => Bottom,
                "A" => A,
                "B" => B,
                "C" => C,
                "D" => D,
                "E" => E,
                "F" => F,
                "G" => G,
                "H" => H,
                "I" => I,
                "J" => J,
                "Middle" => Middle,
                _ => Default
            };
        }
    }
}
