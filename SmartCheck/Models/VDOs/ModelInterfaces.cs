namespace SmartCheck.Models.VDOs
{
    /* Preguntas que calculan su puntuacion (color) al cargarse */
    public interface IScoreValidator
    {
        /// <summary>
        /// Computes the question's score when it loads.
        /// </summary>
        void CheckScore();
    }

    /* Preguntas de opciones: la opcion respondida decide las condicionales */
    public interface IOptionsQuestion
    {
        /// <summary>
        /// The chosen option, which decides the conditional questions.
        /// </summary>
        string AnswerOption { get; }
    }

    /* Preguntas con documentos adjuntos */
    public interface IDocuments
    {
    }
}
