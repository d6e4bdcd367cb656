/*
 * Holds one nullable string property named Guid, which is not of type System.Guid.
 */
using System;

namespace Backend.Models
{
    public class Mybase
    {

        public string? Guid { get; set; }



    }
}
