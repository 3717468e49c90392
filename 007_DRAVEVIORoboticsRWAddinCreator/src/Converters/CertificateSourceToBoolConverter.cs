using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using av = DRAVEVIO.Robotics.RWAddinCreator.ViewModels;

namespace DRAVEVIO.Robotics.RWAddinCreator.Converters
{
    /// <summary>
    /// Binds one radio button per source. The binding parameter names that button's source, "File"
    /// or "Store", and is matched ignoring case.
    /// </summary>
    public class CertificateSourceToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Convert the Certificate source to the boolean value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays false for None, for any other enum value, and for a value that is not a
            // CertificateSource.
            bool rboolean = false;

            if (value is av.CertificateViewModel.CertificateSource)
            {
                switch ((av.CertificateViewModel.CertificateSource)value)
                {
                    case av.CertificateViewModel.CertificateSource.File:
                        // The parameter must not be null, since ToString is called on it. "file"
                        // and "FILE" also match.
                        rboolean = String.Compare(parameter.ToString(), "File", true, culture) == 0;
                        break;
                    case av.CertificateViewModel.CertificateSource.Store:
                        rboolean = String.Compare(parameter.ToString(), "Store", true, culture) == 0;
                        break;
                    case av.CertificateViewModel.CertificateSource.None:
                        break;
                    default:

                        break;
                }

            }

            return rboolean;
        }
        /// <summary>
        /// Convert the boolean value to the Certificate source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value == true)
                {
                    if (String.Compare(parameter.ToString(), "File", true, culture) == 0)
                    {
                        return av.CertificateViewModel.CertificateSource.File;
                    }
                    else if (String.Compare(parameter.ToString(), "Store", true, culture) == 0)
                    {
                        return av.CertificateViewModel.CertificateSource.Store;
                    }
                    else
                    {
                        return av.CertificateViewModel.CertificateSource.None;
                    }
                }
                else
                {
                    // An unchecked button yields None, the same result as a parameter that names
                    // neither source.
                    return av.CertificateViewModel.CertificateSource.None;
                }
            }

            return av.CertificateViewModel.CertificateSource.None;
        }

    }
}
