/*
 * Turns an image base name into a Style for an Image. The plain PNG is the default source, and
 * hover, disabled and pressed variants are added as triggers only when a matching PNG exists among
 * the assembly's embedded WPF resources. The resource names are read once, when the type is first
 * used, and reused for every conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WindowsPhonePCApp.Views.Converters
{
    public class ImageButtonStyleToggleConverter : IValueConverter
    {
        /// <summary>
        /// Built once in the static initializer; ToList forces the deferred iterator to run here,
        /// so the resource stream is opened and closed during type initialization. Compiled XAML
        /// entries are dropped, leaving image and other file names.
        /// </summary>
        private static readonly List<string> ResourceNames = GetResourceNames().Where(item => !item.EndsWith(".baml")).ToList();

        /// <summary>
        /// Finds and returns all resourcenames in the application. Will ignore all resources in external assemblies as far I have been able to test.
        /// </summary>
        /// <returns>IEnumerable<string>, all resource names of external resources in the executing assembly.</returns>
        private static IEnumerable<string> GetResourceNames()
        {
            // WPF stores application resources in a single manifest stream named after the
            // assembly with a .g.resources suffix; its keys are compared below against relative
            // paths such as resources/images/name.png.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblyName = assembly.GetName().Name;
            string resourceStreamName = $"{assemblyName}.g.resources";
            // Because this is an iterator, the stream is opened only when enumeration starts, and
            // the using blocks close it when enumeration completes.
            using (Stream stream = assembly.GetManifestResourceStream(resourceStreamName))
            {
                using (ResourceReader reader = new ResourceReader(stream))
                {
                    IDictionaryEnumerator enumerator = reader.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        yield return enumerator.Key.ToString();
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a style based on a image file, with automatic support for Disabled, MouseOver and Pressed states
        /// </summary>
        /// <param name="value">The name of the image file</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With no matching variants, the style only sets Image.Source to the base PNG; a null
            // value formats as an empty name, giving a path ending in /.png.
            var buttonStyle = new Style();

            buttonStyle.Setters.Add(new Setter()
            {
                Property = Image.SourceProperty,
                Value = new BitmapImage(new Uri($"pack://application:,,,/resources/images/{value}.png")),
            });

            // For a value of close, this looks for resources/images/close_hover.png; the
            // comparison ignores case.
            string hoverResource = $"resources/images/{value}_hover.png";
            if ((ResourceNames.Contains(hoverResource, StringComparer.InvariantCultureIgnoreCase)))
            {
                var hoverTrigger = new Trigger()
                {
                    Property = Image.IsMouseOverProperty,
                    Value = true,
                };

                hoverTrigger.Setters.Add(new Setter()
                {
                    Property = Image.SourceProperty,
                    Value = new BitmapImage(new Uri($"pack://application:,,,/{hoverResource}")),
                });

                buttonStyle.Triggers.Add(hoverTrigger);
            }

            string disableResource = $"resources/images/{value}_disable.png";
            if ((ResourceNames.Contains(disableResource, StringComparer.InvariantCultureIgnoreCase)))
            {
                var disabledTrigger = new Trigger()
                {
                    Property = Image.IsEnabledProperty,
                    Value = false,
                };

                disabledTrigger.Setters.Add(new Setter()
                {
                    Property = Image.SourceProperty,
                    Value = new BitmapImage(new Uri($"pack://application:,,,/{disableResource}")),
                });

                buttonStyle.Triggers.Add(disabledTrigger);
            }

            string pressResource = $"resources/images/{value}_pressdown.png";
            if ((ResourceNames.Contains(pressResource, StringComparer.InvariantCultureIgnoreCase)))
            {
                // The pressed state belongs to the enclosing Button, not to the Image, so it is
                // read through a binding to the nearest Button ancestor instead of a property
                // trigger.
                var pressDownTrigger = new DataTrigger()
                {
                    Binding = new Binding("IsPressed")
                    {
                        RelativeSource = new RelativeSource
                        {
                            Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof (Button)
                        }
                    },

                    Value = true
                };

                pressDownTrigger.Setters.Add(new Setter()
                {
                    Property = Image.SourceProperty,
                    Value = new BitmapImage(new Uri($"pack://application:,,,/{pressResource}")),
                });

                // When several triggers are active and set the same property, the one later in the
                // collection wins, so pressed overrides disabled and hover, and disabled overrides
                // hover.
                buttonStyle.Triggers.Add(pressDownTrigger);
            }

            return buttonStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
