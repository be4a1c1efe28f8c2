/*
 * Groups configuration values as compile-time constants: service base addresses and client
 * timeouts, Spanish project status and column names, pagination header names, crop ratio and
 * resize limits, and trace and self-capture status codes with their Spanish display messages.
 * Because every member is a const, its value is written into the calling code when that code is
 * compiled. The class has no access modifier, so it is internal to its assembly, and it holds no
 * state.
 */
namespace FenleBex.Util
{
    /// <summary>
    /// Constantes de configuración
    /// </summary>
    class Constants
    {
        // Base urls
        public const string BASE_API_URL = "https://api.service.example/api";
        public const string BASE_CAPTURE_URL = "https://web.service.example/app";
        /// <summary>
        /// Both client timeouts have the same value but are separate constants, so either can be
        /// changed alone.
        /// </summary>
        public const int BASE_API_CLIENT_TIMEOUT = 120000;
        public const int BASE_CAPTURE_CLIENT_TIMEOUT = 120000;

        // Nombre de token en cliente REST
        public const string AUTH_TOKEN_NAME = "Authorization";

        // Nombres de estatus local
        public const string PROJECT_STATUS_SYNC = "Sincronizado";
        /// <summary>
        /// Together with PROJECT_STATUS_SYNC, these are the three local project status texts, all
        /// in Spanish display form.
        /// </summary>
        public const string PROJECT_STATUS_REMOTE = "Remoto";
        public const string PROJECT_STATUS_LOCAL = "Local";

        // Nombres de propiedades en columnas de proyecto/colección
        public const string PROPERTY_DATACARD_ID = "DataCardId";
        /// <summary>
        /// Both ID property names are in English, while the rest of this group are Spanish display
        /// texts.
        /// </summary>
        public const string PROPERTY_PROJECT_ID = "ProjectId";
        /// <summary>
        /// Characters such as ¿ and í make several of these names non-ASCII, so any file or stream
        /// that stores them must keep a Unicode encoding.
        /// </summary>
        public const string PROPERTY_HAS_IMAGE = "¿Fotografía?";
        public const string PROPERTY_LAST_STATUS = "Estatus";
        public const string PROPERTY_LAST_DATE = "Fecha estatus";
        public const string PROPERTY_CREATE_DATE = "Creado";
        public const string PROPERTY_EDIT_ROW = "Editar";
        public const string PROPERTY_SELECTION_TEXT = "Seleccionar";
        /// <summary>
        /// Unlike PROPERTY_SELECTION_TEXT, this value is a lower-case identifier rather than a
        /// display text.
        /// </summary>
        public const string PROPERTY_SELECTION_VALUE = "status";
        public const string PROPERTY_DETAIL_ROW = "Detalle";
        public const string PROPERTY_REVIEWED = "Revisado";
        public const string PROPERTY_SELF_INVITE = "Invitación";
        public const string PROPERTY_FAVORITE = "Favorito";
        public const string PROPERTY_UPDATED_DATE = "Actualizado";

        // Valores de columnas significativas
        public const string COLUMN_YES_HAVE_IMAGE = "Sí";
        /// <summary>
        /// Together with COLUMN_YES_HAVE_IMAGE, this gives the two values for the column named by
        /// PROPERTY_HAS_IMAGE.
        /// </summary>
        public const string COLUMN_NO_HAVE_IMAGE = "No";

        // Tamaño en lotes para insertar registros nuevos
        public const int BATCH_IMPORT_SIZE = 25;

        // Nombres de headers para paginación
        public const string HEADER_TOTAL_RECORDS = "totalRecords";
        /// <summary>
        /// Seven pagination header names are defined here, all written in camelCase.
        /// </summary>
        public const string HEADER_TOTAL_PAGES = "totalPages";
        public const string HEADER_CURRENT_PAGE = "currentPage";
        public const string HEADER_PAGE_SIZE = "pageSize";
        public const string HEADER_TOTAL_WITH_IMAGE = "totalWithImage";
        public const string HEADER_TOTAL_WITHOUT_IMAGE = "totalWithoutImage";
        public const string HEADER_TOTAL_RECORDS_IN_PROJECT = "totalRecordsInProject";

        // Crop ratio niveles de acercamiento
        public const int CROP_RATIO_WIDTH_UNITS = 4;
        /// <summary>
        /// Together with the width units, this sets a 4:5 width-to-height ratio; for example, a
        /// width of 400 gives a height of 500.
        /// </summary>
        public const int CROP_RATIO_HEIGHT_UNITS = 5;

        // Crop resize limits units
        public const int GAP_VIEWPORT_IMAGE = 12;
        public const int CPX_THUMB_WIDTH_MOVE = 20;
        public const int CPX_THUMB_WIDTH_RESIZE = 8;
        /// <summary>
        /// This value and GAP_PERCENTAGE add up to exactly 1.0 (0.85 + 0.15).
        /// </summary>
        public const double RESIZE_PERCENTAGE = 0.85;
        public const double GAP_PERCENTAGE = 0.15;
        /// <summary>
        /// This has the same value as GAP_PERCENTAGE but is a separate constant, so each can be
        /// changed without affecting the other.
        /// </summary>
        public const double CROP_MIN_WIDTH_PERCENTAGE = 0.15;

        // Tipos de imagenes de identidaad
        public const string PRIMARY_IMAGE = "PRIMARY_IMAGE";

        // Nombre de archivo temporal para comparar imágenes
        public const string TEMP_FILE_NAME = "temp_pic";
        public const int DEFAULT_IMAGE_OUTPUT_QUALITY = 100;

        // Nombres de estatus en bitacora local
        public const string TRACE_STATUS_NEW = "NEW";
        /// <summary>
        /// The status codes are upper-case with underscores, and the Spanish MESSAGE_ texts below
        /// cover only some of the six codes.
        /// </summary>
        public const string TRACE_STATUS_UPDATED = "UPDATED";
        public const string TRACE_STATUS_READY_TO_PRINT = "READY_TO_PRINT";
        public const string TRACE_STATUS_PRINTED_AGAIN = "PRINTED_AGAIN";
        public const string TRACE_STATUS_DOWNLOADED = "DOWNLOADED";
        public const string TRACE_STATUS_PRINTED = "PRINTED";
        /// <summary>
        /// No code constant in this class shares this message's PENDING_TO_PRINT name.
        /// </summary>
        public const string MESSAGE_TRACE_STATUS_PENDING_TO_PRINT = "Pendiente imprimir";
        public const string MESSAGE_TRACE_STATUS_READY_TO_PRINT = "Listo para imprimir";
        public const string MESSAGE_TRACE_STATUS_PRINTED_AGAIN = "Reimprimir";

        // Estatus de autocaptura
        public const string SELF_CAPTURE_ERROR = "ERROR_VALIDATION_TRY_AGAIN";
        /// <summary>
        /// The six codes here and the six MESSAGE_SELF_CAPTURE texts below are listed in the same
        /// order, one text per code.
        /// </summary>
        public const string SELF_CAPTURE_READY_FOR_UPDATE = "READY_FOR_UPDATE_IMAGE";
        public const string SELF_CAPTURE_READY_FOR_SEND = "READY_FOR_SEND_INVITE";
        public const string SELF_CAPTURE_SENT = "INVITATION_SENT";
        public const string SELF_CAPTURE_SCHEDULED = "SCHEDULED_FOR_SEND";
        public const string SELF_CAPTURE_CARD_UPDATED = "DATA_CARD_UPDATED";

        // Mensajes de estatus de autocaptura
        public const string MESSAGE_SELF_CAPTURE_ERROR = "Error de validación";
        public const string MESSAGE_SELF_CAPTURE_READY_FOR_UPDATE = "Preparando envío";
        public const string MESSAGE_SELF_CAPTURE_READY_FOR_SEND = "Listo para enviar";
        public const string MESSAGE_SELF_CAPTURE_SENT = "Enviada";
        public const string MESSAGE_SELF_CAPTURE_SCHEDULED = "Programado envío";
        public const string MESSAGE_SELF_CAPTURE_CARD_UPDATED = "Registro actualizado";

        // Mensajes para casos especiales
        public const string MESSAGE_SELF_CAPTURE_INVITE_NA = "No disponible";
        /// <summary>
        /// These two special-case messages have no matching code constant in this class.
        /// </summary>
        public const string MESSAGE_SELF_CAPTURE_NOT_SELF_CAPTURE = "No enviada";
    }
}
