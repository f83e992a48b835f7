/*
 * Builds a DataQueryOptions from the request's query string. Only the filter and top keys are
 * stored, and every other property keeps its default.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Http;
using DraroVia.Common.Misc;
using DraroVia.DTO;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public class DataQueryOptions
    {
        public string Filter { get; internal set; }
        public string OrderBy { get; internal set; }
        public int Top { get; internal set; }
        public string Skip { get; internal set; }
        public string Select { get; internal set; }
        public string Expand { get; internal set; }

        /// <summary>
        /// Parses the data from the request and inserts them into the DataQueryOptions where possible.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public static DataQueryOptions ParseRequest(HttpRequest request)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(request.QueryString.Value);

            DataQueryOptions queryOptions = new DataQueryOptions();
            try
            {
                foreach (string queryKey in queryString.Keys)
                {
                    // With a repeated key only the first value counts, e.g. top=5&top=7 yields 5.
                    string queryValue = queryString.GetValues(queryKey)?.FirstOrDefault();

                    // The switch compares keys case-sensitively, so "Top" or "Filter" is not
                    // recognised.
                    switch (queryKey)
                    {
                        case "filter":
                            queryOptions.Filter = queryValue;
                            break;
                        case "top":
                            // Convert.ToInt32 returns 0 for a missing value and throws for text
                            // such as top=abc. The catch below then ends the loop, so later keys
                            // go unread, while options already set are kept and returned.
                            queryOptions.Top = Convert.ToInt32(queryValue,CultureInfo.InvariantCulture);
                            break;
                        case "$orderby":
                            break;
                        case "$skip":
                            break;
                        case "$select":
                            break;
                        case "$expand":
                            break;
                    }
                }
            }
            catch (Exception) { }


            return queryOptions;
        }
    }
}
