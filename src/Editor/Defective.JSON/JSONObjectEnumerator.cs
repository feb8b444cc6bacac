/*
 * Walks the children of an array or object JSONObject by index, from 0 up to count minus one, so
 * it can back a foreach loop; the constructor rejects any value that is not a container.
 */
using System.Collections;

namespace Defective.JSON
{
    public class JSONObjectEnumerator : IEnumerator
    {
        public JSONObject target;
        /// <summary>
        /// Starts one before the first child, so the first MoveNext lands on index 0; Reset returns
        /// here.
        /// </summary>
        private int position = -1;

        public JSONObjectEnumerator(JSONObject jsonObject)
        {
            if (!jsonObject.isContainer)
            {
                throw new System.InvalidOperationException("JSONObject must be an array or object to provide an iterator");
            }
            target = jsonObject;
        }

        public bool MoveNext()
        {
            position++;
            return position < target.count;
        }

        public void Reset()
        {
            position = -1;
        }

        object IEnumerator.Current { get { return Current; } }
        public JSONObject Current { get { return target[position]; } }
    }
}
