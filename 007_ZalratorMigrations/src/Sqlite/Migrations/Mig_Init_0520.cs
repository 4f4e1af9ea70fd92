using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Zalrator.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Mig_Init_0520 : Migration
    {
        /// <summary>
        /// Reverts this migration by dropping every table it created, which leaves an empty schema.
        /// The order follows table dependencies, so each referencing table is removed before the
        /// table it points to. Any data still in these tables is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This first group holds the leaf tables, which nothing else depends on. Their order
            // among themselves is free, but a new dependent table must be added in this group,
            // ahead of its parent.
            migrationBuilder.DropTable(
                name: "audio_file_item");

            migrationBuilder.DropTable(
                name: "category");

            migrationBuilder.DropTable(
                name: "flashcard_history");

            migrationBuilder.DropTable(
                name: "friend_link");

            migrationBuilder.DropTable(
                name: "grammar_example_row");

            migrationBuilder.DropTable(
                name: "grammar_unit");

            migrationBuilder.DropTable(
                name: "learning_book_share");

            migrationBuilder.DropTable(
                name: "learning_item");

            migrationBuilder.DropTable(
                name: "lesson_access");

            migrationBuilder.DropTable(
                name: "lesson_artifact");

            migrationBuilder.DropTable(
                name: "lesson_item");

            migrationBuilder.DropTable(
                name: "lesson_item_lexeme");

            migrationBuilder.DropTable(
                name: "lesson_share");

            migrationBuilder.DropTable(
                name: "lexeme_grade");

            migrationBuilder.DropTable(
                name: "publisher_member");

            migrationBuilder.DropTable(
                name: "quiz_attempt");

            migrationBuilder.DropTable(
                name: "quiz_option");

            migrationBuilder.DropTable(
                name: "role");

            migrationBuilder.DropTable(
                name: "saved_sense_local");

            migrationBuilder.DropTable(
                name: "srs_setting");

            migrationBuilder.DropTable(
                name: "srs_state");

            migrationBuilder.DropTable(
                name: "sync_queue");

            migrationBuilder.DropTable(
                name: "sync_state");

            migrationBuilder.DropTable(
                name: "translated_text_cache");

            migrationBuilder.DropTable(
                name: "translation");

            migrationBuilder.DropTable(
                name: "user_language");

            migrationBuilder.DropTable(
                name: "user_lesson_folder");

            migrationBuilder.DropTable(
                name: "user_lesson_link");

            migrationBuilder.DropTable(
                name: "user_native_chunks_override");

            migrationBuilder.DropTable(
                name: "user_native_override");

            migrationBuilder.DropTable(
                name: "user_note");

            migrationBuilder.DropTable(
                name: "user_target_chunks_override");

            migrationBuilder.DropTable(
                name: "word_form");

            migrationBuilder.DropTable(
                name: "word_phrase");

            migrationBuilder.DropTable(
                name: "word_sentence");

            // From here on, each table is one that earlier tables depend on. Moving any of these
            // drops above their dependents can make the drop fail while foreign key enforcement is
            // on.
            migrationBuilder.DropTable(
                name: "playlist");

            migrationBuilder.DropTable(
                name: "grammar_group_row");

            migrationBuilder.DropTable(
                name: "grammar_topic");

            migrationBuilder.DropTable(
                name: "learning_book");

            migrationBuilder.DropTable(
                name: "friend");

            migrationBuilder.DropTable(
                name: "quiz_question");

            // lesson goes only after lesson_access, lesson_artifact, lesson_item, lesson_share and
            // user_lesson_link have been dropped.
            migrationBuilder.DropTable(
                name: "lesson");

            // word goes after word_form, word_phrase and word_sentence have been dropped.
            migrationBuilder.DropTable(
                name: "word");

            migrationBuilder.DropTable(
                name: "grammar_set");

            migrationBuilder.DropTable(
                name: "quiz_session");

            migrationBuilder.DropTable(
                name: "publisher");

            // word_lexeme stays last because tables dropped earlier, such as lesson_item_lexeme
            // and lexeme_grade, depend on it.
            migrationBuilder.DropTable(
                name: "word_lexeme");
        }
    }
}
