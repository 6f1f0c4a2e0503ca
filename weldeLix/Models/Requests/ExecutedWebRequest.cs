/*
 * Stores a request Uid as a SQLite primary key; sqlite-net needs the empty constructor to build
 * rows when reading back.
 */
using SQLite;
namespace weldeLix.Models.Requests {
    public class ExecutedWebRequest {
        [PrimaryKey]
        public string Uid { get; set; }

        public ExecutedWebRequest(string uid) {
            Uid = uid;
        }

        public ExecutedWebRequest() {

        }
    }
}
