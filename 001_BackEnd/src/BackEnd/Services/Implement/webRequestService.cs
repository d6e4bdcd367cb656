/*
 * Runs a BQL query against an oBIX endpoint and turns the reply into Device_value items. obixQuery
 * POSTs the query, wrapped in an XML str element, with Basic authentication built from the stored
 * credentials. It reads the XML reply, converts it to JSON with Newtonsoft, parses that through
 * Welcome.FromJson, and then splits each returned str value into a tag name and a point name.
 */
using Newtonsoft.Json;
using Repository.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Backend.Services.Implement
{
    public class webRequestService
    {
        private readonly string username;
        private readonly string password;

        /// <summary>The oBIX login comes from the ObixApiConfig setting.</summary>
        public webRequestService(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public List<Device_value>  obixQuery(string urlString, string bql)
        {
            List<Device_value>  lists = new List<Device_value>() ;

            // The Basic value is the Base64 of "username:password" encoded as ISO-8859-1. The
            // header is added directly, so credentials go out on the first request without waiting
            // for a challenge.
            string authString = Convert.ToBase64String(
            Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password)
            );

            string url = urlString;


            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Headers.Add("Authorization", "Basic " + authString);

            request.PreAuthenticate = true;

            using (StreamWriter sw = new StreamWriter(request.GetRequestStream()))
            {
                // SecurityElement.Escape turns quotes, ampersands and angle brackets into
                // entities, so the query text cannot break out of the single-quoted val attribute.
                string preXml = "<str val='" + SecurityElement.Escape(bql) +"'/>";
                sw.Write(preXml);
            }




            String responseXml;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                responseXml = reader.ReadToEnd();
            }


            System.Xml.XmlDocument doc = new XmlDocument();
            // With a null resolver, external resources referenced in the reply's DTD are not
            // fetched while the XML loads.
            doc.XmlResolver = null;
            doc.LoadXml(responseXml);

            string jsonText = JsonConvert.SerializeXmlNode(doc);

            Welcome welcome = Welcome.FromJson(jsonText);



            //取temp的數值
            foreach( Str d_temp in welcome.Obj.Str)
            {

                Device_value device_Value = new Device_value();

                // The full returned string is kept unchanged in value; only the names below are
                // derived from it.
                device_Value.value = d_temp.Val; //Device value

                // Only the part before the first comma is parsed. For "/a/b/c/p/x,rest" it is
                // "/a/b/c/p/x", which splits into ["", "a", "b", "c", "p", "x"] with Length 6. The
                // leading slash makes index 0 empty.
                string[] arr = d_temp.Val.Split(',');  //分割tag_name, point_name, device_id/devices_id
                string[] arrr = arr[0].Split('/');  //分割tag_name, point_name, device_id/devices_id/

                device_Value.tag_name = "";
                for (int q = 0; q < arrr.Length; q++)
                {
                    // Tracing that example: q=1 gives tag "a", q=2 and q=3 append "_b" and "_c",
                    // q=4 (Length-2) gives point "p", and the last segment "x" is dropped, so the
                    // tag is "a_b_c". This check comes first, so for "/a/b" (Length 3) "a" becomes
                    // the point and the tag stays "".
                    if (q == arrr.Length - 2)
                    {
                        device_Value.point_name = arrr[q];
                    }
                    else if (q == 1)
                    {
                        device_Value.tag_name += arrr[q];
                    }
                    else if (q > 1 && q < arrr.Length - 2)
                    {
                        device_Value.tag_name += "_" + arrr[q];
                    }
                }

                lists.Add(device_Value);

            }


            return lists;
        }




    }
}
