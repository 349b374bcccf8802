/*
 * Gives the program typed, read-only access to its embedded strings and images. One
 * ResourceManager is created lazily, bound to the "Pma5110Keyfob.Properties.Resources" resource
 * set in this assembly, and it serves every lookup. Each property asks that manager for the entry
 * of its own name under the one shared culture setting. Callers such as the about dialog read a
 * property whenever they need a value, and this class keeps nothing besides the manager and the
 * culture. Image properties cast the fetched object to Bitmap, while the one string property
 * returns text that is used as a format string. The order of calls does not matter, because
 * whichever property is read first builds the manager.
 */
namespace Pma5110Keyfob.Properties
{
    /// <summary>
    /// All members are static, so the class works as a holder for lookups rather than as an object
    /// that callers create and keep.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources
    {

        /// <summary>
        /// Stays null until the first read of ResourceManager, then holds the one manager that
        /// every property below queries.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// The culture passed to every lookup. While it stays null, the ResourceManager resolves
        /// values for the current UI culture of the calling thread.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Has no body and keeps no state. The suppression attribute tells code analysis not to
        /// flag the constructor for having no callers.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        /// Any code in the assembly can use this to look up names that have no typed property here,
        /// and it gets the same manager and the same lookups as the properties.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built only on the first read, and the check has no lock. Two
                // threads reading for the first time at once could each build a manager, and
                // whichever assignment lands last is kept.
                if ((resourceMan == null))
                {
                    // The base name must match the namespace-qualified name of the embedded
                    // resource set. A mismatch does not fail here; it shows up as
                    // MissingManifestResourceException when a value is first requested.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Pma5110Keyfob.Properties.Resources", typeof(Resources).Assembly);
                    // The manager is built in a local before it is stored, so the field holds
                    // either null or a finished object.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for every later lookup through every property at once,
        /// since they all pass this same field. Values already returned are not affected.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Returns the about-dialog text. AboutBox passes it to string.Format with the version as
        /// the only argument, so any placeholder other than {0} in the text would throw
        /// FormatException there.
        /// </summary>
        internal static string AboutBoxInfoString
        {
            get
            {
                // GetString returns null for an absent name, and string.Format in the AboutBox
                // constructor then throws ArgumentNullException.
                return ResourceManager.GetString("AboutBoxInfoString", resourceCulture);
            }
        }

        /// <summary>
        /// Banner image that the about dialog shows at its top in an auto-sized picture box, so the
        /// image's own size sets that area's size.
        /// </summary>
        internal static global::System.Drawing.Bitmap bannrbmp
        {
            get
            {
                // Every read repeats the lookup through the manager; no result is kept in this
                // class.
                object obj = ResourceManager.GetObject("bannrbmp", resourceCulture);
                // An absent name yields null, which the cast passes through. A stored object that
                // is not a Bitmap makes the cast throw InvalidCastException.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// One of three LED images here, alongside red_led and yellow_led, and each is fetched on
        /// its own by name.
        /// </summary>
        internal static global::System.Drawing.Bitmap green_led
        {
            get
            {
                object obj = ResourceManager.GetObject("green_led", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Each property fetches by a string equal to its own name, and the match is made only at
        /// run time. Renaming the property or the resource entry on its own breaks the link without
        /// any build error.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_00_basis_house
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_00_basis_house", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// The garage_close series runs from this unnumbered entry through _1 to _27, 28 images in
        /// all, each with its own property. There is no indexed accessor, so code that steps
        /// through the series must either name each property or build the name string and call
        /// ResourceManager.GetObject itself.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Properties are ordered by name as text, so _10 through _19 follow _1 directly and come
        /// before _2. The number in the name, not the position here, gives the place in the series.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_1
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_10
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_10", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_11
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_11", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_12
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_12", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_13
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_13", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_14
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_14", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_15
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_15", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_16
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_17
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_17", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_18
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_19
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_19", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// The _2 entry picks up here, after _19, following that text order of names.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_2
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_20
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_20", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_21
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_21", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_22
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_22", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_23
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_23", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_24
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_25
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_25", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_26
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_26", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_27
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_27", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_3
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_3", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_4
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_4", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_5
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_5", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_6
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_6", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_7
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_7", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_8
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_8", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_close_cropped_at_92x694_9
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_close_cropped_at_92x694_9", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// The only garage_open image; unlike the close entries it has no numbered variants.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_04_garage_open_cropped_at_92x694
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_04_garage_open_cropped_at_92x694", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Each of the next five entries holds one image with an "on" suffix, and none of them has
        /// an "off" counterpart in this class. The whole name, including its number pair, must be
        /// given exactly when the image is fetched by string.
        /// </summary>
        internal static global::System.Drawing.Bitmap brirara_ha_img_05_stehlampe_on_cropped_at_1260x1119
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_05_stehlampe_on_cropped_at_1260x1119", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_06_esstisch_on_cropped_at_1733x828
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_06_esstisch_on_cropped_at_1733x828", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_07_deckenlicht_on_cropped_at_861x164
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_07_deckenlicht_on_cropped_at_861x164", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_08_heizung_on_cropped_at_1020x883
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_08_heizung_on_cropped_at_1020x883", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap brirara_ha_img_09_klima_on_cropped_at_2050x721
        {
            get
            {
                object obj = ResourceManager.GetObject("brirara_ha_img_09_klima_on_cropped_at_2050x721", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// This name is written in capitals. Lookups are case-sensitive by default, so the spelling
        /// must match the resource entry exactly.
        /// </summary>
        internal static global::System.Drawing.Bitmap BRIRARA_LOGO
        {
            get
            {
                object obj = ResourceManager.GetObject("BRIRARA_LOGO", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Like every image property, this returns whatever Bitmap the manager finds for the
        /// current culture, so a culture-specific resource set that holds an entry of the same name
        /// would take its place.
        /// </summary>
        internal static global::System.Drawing.Bitmap information
        {
            get
            {
                object obj = ResourceManager.GetObject("information", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap OptionsHS
        {
            get
            {
                object obj = ResourceManager.GetObject("OptionsHS", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// This is read the same way as green_led and yellow_led; the three differ only in the
        /// resource name they ask for.
        /// </summary>
        internal static global::System.Drawing.Bitmap red_led
        {
            get
            {
                object obj = ResourceManager.GetObject("red_led", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap RepeatHS
        {
            get
            {
                object obj = ResourceManager.GetObject("RepeatHS", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap RestartHS
        {
            get
            {
                object obj = ResourceManager.GetObject("RestartHS", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Adding an image means adding a property with the matching name string and the Bitmap
        /// cast, or else calling ResourceManager.GetObject directly.
        /// </summary>
        internal static global::System.Drawing.Bitmap yellow_led
        {
            get
            {
                object obj = ResourceManager.GetObject("yellow_led", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
