/*
 * Holds a vehicle's VIN, make and fuel type, and fills the VIN and fuel type by parsing OBD
 * adapter replies. The replies are space-separated hexadecimal byte tokens, possibly spread over
 * rows separated by carriage returns.
 */
using System;
using System.Windows.Controls;

namespace VALNEBEX.Common
{
    public class Car
    {
       public  String VIN { get; set; }

       public String Mark { get; set; }

       public Fuel FuelType{get;set;}


        public Car()
        {
            FuelType = new Fuel();

            VIN = "none";
            Mark = "Inny";
        }

        /// <summary>
        /// Skips the first three tokens of every row and turns each remaining hex token into one
        /// ASCII character, dropping "00" padding. The characters from all rows are joined and
        /// replace VIN. Example: row "49 02 01 31 47 31" adds "1G1".
        /// </summary>
        public void decodeVIN(String obdResult)
        {
            String result = "";
            
            String s = obdResult.Trim();

            String[] rows = s.Split('\r');

            foreach (String row in rows)
            {
                String[] items = row.Split(' ');

                for (int i = 3; i < items.Length; i++)
                {
                    if (!String.IsNullOrEmpty(items[i])&&items[i]!="00")
                    {
                        byte b = Convert.ToByte(items[i], 16);
                        result = result + (Convert.ToChar(b));

                    }

                }
            }
            VIN = result;
        }


        /// <summary>
        /// Reads only the first row, whose data bytes start at token 2. The first data byte becomes
        /// FuelType.id, so "41 51 01" gives id 1.
        /// </summary>
        public void decodeFuelType(String obdResult)
        {
            String z = obdResult.Trim();
            String[] items,rows;
            byte[] s;
            rows = z.Split('\r');

            if (rows.Length > 0)
            {
                items = rows[0].Split(' ');
                s= new byte[1];
                for (int i = 2; i < items.Length; i++)
                {
                    if (!String.IsNullOrEmpty(items[i]))
                    {
                       s[i-2]=Convert.ToByte(items[i], 16);
                      }
                }
                FuelType.id = s[0];
            }
        } 
      }
}
