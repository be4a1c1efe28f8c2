/*
 * Holds a label id with its label and text captions.
 */
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    class DataCardDetail
    {
        public string LabelId { get; set; }
        public string LabelCaption { get; set; }
        public string TextCaption { get; set; }
    }
}
