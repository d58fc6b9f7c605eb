// The Update and Delete buttons of the to-do cards in Views/Home/Index.cshtml.
$(function () {
    $(document).on('click', '.deleteBtn', function () {
        var card = $(this).closest('.set-card-body');
        var token = $('input[name="__RequestVerificationToken"]').val();
        $.post('/Home/Delete', { id: $(this).data('id'), __RequestVerificationToken: token }, function () {
            card.remove();
        });
    });

    $(document).on('click', '.updateBtn', function () {
        $.get('/Home/PopulateForm', { id: $(this).data('id') }, function (item) {
            $('#id_').val(item.id);
            $('#name_').val(item.name).focus();
            $('#id_').closest('form').attr('action', '/Home/Update');
        });
    });
});
