/*
 * Maps a CertificateSource enum value to a boolean and back for a WPF binding, with the converter
 * parameter naming the option ("File" or "Store") that the bound control stands for. Convert
 * yields true only when the value matches that parameter, compared case-insensitively with the
 * given culture. ConvertBack turns true into the named source and anything else into None.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;

namespace DRAVEVIO.Robotics.RWAddinCreator.Converters
{
    public class CertificateSourceToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Convert the Certificate source to the boolean value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays false for a null or non-CertificateSource value, so the control shows as
            // unselected.
            bool isSelected = false;

            if (value is CertificateViewModel.CertificateSource)
            {
                switch ((CertificateViewModel.CertificateSource)value)
                {
                    case CertificateViewModel.CertificateSource.File:
                        // Example: value File with parameter "file" gives true, while value File
                        // with parameter "Store" gives false.
                        isSelected = String.Compare(parameter.ToString(), "File", true, culture) == 0;
                        break;
                    case CertificateViewModel.CertificateSource.Store:
                        isSelected = String.Compare(parameter.ToString(), "Store", true, culture) == 0;
                        break;
                    // None matches no parameter, so every bound control shows as unselected.
                    case CertificateViewModel.CertificateSource.None:
                        break;
                    default:

                        break;
                }

            }

            return isSelected;
        }
        /// <summary>
        /// Convert the boolean value to the Certificate source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                // A false value maps to None rather than to the other source.
                if ((bool)value == true)
                {
                    if (String.Compare(parameter.ToString(), "File", true, culture) == 0)
                    {
                        return CertificateViewModel.CertificateSource.File;
                    }
                    else if (String.Compare(parameter.ToString(), "Store", true, culture) == 0)
                    {
                        return CertificateViewModel.CertificateSource.Store;
                    }
                    else
                    {
                        // A parameter naming neither option yields None even when the value is
                        // true.
                        return CertificateViewModel.CertificateSource.None;
                    }
                }
                else
                {
                    return CertificateViewModel.CertificateSource.None;
                }
            }

            return CertificateViewModel.CertificateSource.None;
        }

    }
}
