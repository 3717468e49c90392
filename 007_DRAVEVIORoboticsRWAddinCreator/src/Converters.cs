namespace DRAVEVIO.Robotics.RWAddinCreator
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using RWAddinCreator.Properties;
    using Packaging;

    /// <summary>
    /// A value converter class of FileSizeUnitTypeConverter.
    /// </summary>
    public class FileSizeUnitTypeConverter : IValueConverter
    {
        /// <summary>
        /// Byte of one gigabyte.
        /// </summary>
        private const long Gigabyte = 1073741824L;

        /// <summary>
        /// Byte of one megabyte.
        /// </summary>
        private const long Megabyte = 1048576L;

        /// <summary>
        /// Byte of one kilobyte.
        /// </summary>
        private const long Kilobyte = 1024L;

        /// <summary>
        /// Converts this instance's attached FileSize to a string representation of itself in the appropriate FileSizeUnitType.
        /// Changes the FileSize to a display FileUnitType convertable or string.
        /// </summary>
        /// <param name="value">Value to be converted, the file size value .</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">Parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object.</param>
        /// <returns>String file size of the converted FileSize.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws InvalidCastException unless the bound value is a boxed long, so an
            // int size cannot be bound directly.
            long size = (long)value;
            // Strictly greater than, so exactly 1073741824 bytes falls through and shows as
            // "1024.0 MB".
            if (size > Gigabyte)
            {
                // Multiplying by 1.0 forces floating division; 1610612736 bytes gives 1.5 and
                // shows "1.5 GB".
                double sizeInGigabytes = size * 1.0d / FileSizeUnitTypeConverter.Gigabyte;
                return sizeInGigabytes.ToString("F1", culture) + " GB";
            }

            if (size > Megabyte)
            {
                double sizeInMegabytes = size * 1.0d / FileSizeUnitTypeConverter.Megabyte;
                return sizeInMegabytes.ToString("F1", culture) + " MB";
            }

            if (size > Kilobyte)
            {
                // Rounded to whole KB; 1536 bytes gives 1.5 and shows "2 KB". Exactly 1024 bytes
                // falls to the next branch.
                return (size * 1.0d / FileSizeUnitTypeConverter.Kilobyte).ToString("F0", culture) + " KB";
            }

            // Every size from 2 to 1024 bytes displays as "1 KB".
            if (size > 1L)
            {
                return "1 KB";
            }

            // Only 1, 0 and negative sizes reach here, shown as a bare number with no unit.
            return size.ToString(culture);
        }

        /// <summary>
        /// Converts this instance's attached FileSize to a string representation of itself in the appropriate FileSizeUnitType.
        /// Changes the FileSize to a display FileUnitType convertable or string.
        /// </summary>
        /// <param name="value">Value to be converted, the file size value.</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">Parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object</param>
        /// <returns>Not supported exception. This method is not supposed to be called from the outside.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A value converter class of ProductTypeOptionsConverter.
    /// </summary>
    public class ProductTypeOptionsConverter : IValueConverter
    {
        /// <summary>
        /// Converts the ProductManifestProductType to a string array.
        /// </summary>
        /// <param name="value">Value to be converted, the ProductManifestProductType.</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">Parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object.</param>
        /// <returns>The string array of the converted ProductManifestProductType.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an array of this enum, including null, yields a null result.
            ProductManifestProductType[] types = value as ProductManifestProductType[];
            if (types == null)
            {
                return null;
            }

            // The output keeps the input order and length, one display string per type.
            string[] productOptions = new string[types.Length];
            int count = 0;
            foreach (ProductManifestProductType proType in types)
            {
                if (proType == ProductManifestProductType.AddIn)
                {
                    // Both branches assign the same resource string, so every entry gets the same
                    // label whatever its type.
                    productOptions[count] = Resources._ProductType_RobotWareAddin_;
                }
                else
                {
                    productOptions[count] = Resources._ProductType_RobotWareAddin_;
                }
                    
                count = count + 1;
            }

            return productOptions;
        }

        /// <summary>
        /// Converts a string array to the ProductManifestProductType
        /// </summary>
        /// <param name="value">Value to be converted, ProductManifestProductType options.</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object.</param>
        /// <returns>Not supported exception.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A value converter class of ProductTypeConverter.
    /// </summary>
    public class ProductTypeConverter : IValueConverter
    {
        /// <summary>
        /// Converts the ProductManifestProductType to a string.
        /// </summary>
        /// <param name="value">Value to be converted, the ProductManifestProductType.</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">Parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object.</param>
        /// <returns>The string of the converted ProductManifestProductType.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the value is not this enum, even though the result ignores it.
            ProductManifestProductType productType = (ProductManifestProductType)value;

            // Every product type maps to the same display string.
            return Resources._ProductType_RobotWareAddin_;
        }

        /// <summary>
        /// Converts a string array to the ProductManifestProductType.
        /// </summary>
        /// <param name="value">Value to be converted,product type options.</param>
        /// <param name="targetType">Target type of the object, no implementation.</param>
        /// <param name="parameter">Parameter of the object, no implementation.</param>
        /// <param name="culture">Language culture of the object.</param>
        /// <returns>The string array of the converted ProductManifestProductType.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string productOption = value as string;
            // A non-string value also becomes null here because of the as cast.
            if (productOption == null)
            {
                return null;
            }
            else
            {
                if (productOption == Resources._ProductType_RobotWareAddin_)
                {
                    return ProductManifestProductType.AddIn;
                }
                // Any other string also maps to RobotWareAddIn, so ConvertBack never fails for a
                // string input.
                return ProductManifestProductType.AddIn;
            }
        }
    }
}
