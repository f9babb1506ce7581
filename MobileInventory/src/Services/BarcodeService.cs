/*
 * Builds a 13-digit code from a GTIN-14 string by dropping its first character and everything
 * after the thirteenth, then appending a check digit computed from the twelve digits in between.
 */
namespace MobileInventory.Services
{
    public class BarcodeService : IBarcodeService
    {
        public string CalculateBarcodeFromGtin14(string barcode)
        {
            char[] barcodeArray = barcode.Substring(1,12).ToCharArray();
            int odd = 0;
            bool even = false;

            foreach (char c in barcodeArray)
            {
                // Weights alternate 1, 3, 1, 3, starting with the first of the twelve digits; a
                // non-digit character makes int.Parse throw.
                if (even)
                {
                    odd += (int.Parse(c.ToString()) * 3);
                    even = false;
                }
                else
                {
                    odd += int.Parse(c.ToString());
                    even = true;
                }                             
            }

            int answer;
            if((odd % 10) == 0)
            {
                answer = odd;
            }
            else
            {
                // Rounds the sum up to the next multiple of ten, so the new digit is 0 to 9; a sum
                // of 89 gives 90 and digit 1.
                answer = (10 - (odd % 10)) + odd;
            }

            int newDigit = answer - odd;

            return barcode.Substring(1, 12) + newDigit.ToString();
        }
    }
}
